// Stand-in for Prism Microsoft.Practices.Prism.MefExtensions.MefServiceLocatorAdapter:
// a service locator (CommonServiceLocator 2.0.5) over a MEF CompositionContainer.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using CommonServiceLocator;

namespace Microsoft.Practices.Prism.MefExtensions
{
    public class MefServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly CompositionContainer compositionContainer;

        public MefServiceLocatorAdapter(CompositionContainer compositionContainer)
        {
            if (compositionContainer == null) throw new ArgumentNullException("compositionContainer");
            this.compositionContainer = compositionContainer;
        }

        /// <summary>The single export of the contract (key, else the type); none is an ActivationException.</summary>
        protected override object DoGetInstance(Type serviceType, string key)
        {
            var exports = compositionContainer.GetExports(serviceType, null, key).ToList();
            if (exports.Count == 0)
                throw new ActivationException(FormatActivationExceptionMessage(new CompositionException("Export not found"), serviceType, key));
            return exports.Single().Value;
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return compositionContainer.GetExports(serviceType, null, null).Select(e => e.Value).ToList();
        }
    }
}
