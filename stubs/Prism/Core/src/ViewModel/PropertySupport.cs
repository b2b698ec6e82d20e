// Stand-in for Prism 4 Microsoft.Practices.Prism.ViewModel.PropertySupport.
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Microsoft.Practices.Prism.ViewModel
{
    public static class PropertySupport
    {
        /// <summary>Name of the property in "() => this.Prop"; an instance property is required.</summary>
        public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null) throw new ArgumentNullException("propertyExpression");
            var memberExpression = propertyExpression.Body as MemberExpression;
            if (memberExpression == null) throw new ArgumentException("The expression is not a member access expression.", "propertyExpression");
            var property = memberExpression.Member as PropertyInfo;
            if (property == null) throw new ArgumentException("The member access expression does not access a property.", "propertyExpression");
            var getMethod = property.GetGetMethod(true);
            if (getMethod == null || getMethod.IsStatic) throw new ArgumentException("The referenced property is a static property.", "propertyExpression");
            return memberExpression.Member.Name;
        }
    }
}
