/*
 * Wraps an XElement so dynamic code can read and write XML with member and indexer syntax. Reading
 * obj.name wraps a child element, and assigning obj.name sets or appends one. obj["x"] reads or
 * writes an attribute, and a cast to string yields the element's text. Each wrapper holds only a
 * reference to its element, so changes made through any wrapper land in the same tree.
 * DynamicXElementWrapperList turns a sequence of elements into wrappers, which All uses to reach
 * every same-named sibling.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Xml.Linq;

namespace MITEVEX.Imp.Common.Helper
{
    public class DynamicXElementWrapper : DynamicObject
    {
        /// <summary>
        /// Every member works on this field, but the parameterless constructor leaves it null, so
        /// such a wrapper has no element until one is supplied.
        /// </summary>
        private XElement _element;

        public XElement Element { get { return _element; } }

        public DynamicXElementWrapper()
        {
        }

        public DynamicXElementWrapper(string name)
            : this(new XElement(name))
        {
        }

        public DynamicXElementWrapper(XElement element)
        {
            _element = element;
        }

        /// <summary>
        /// An existing child of that name gets the new value; otherwise a child is appended in the
        /// element's default namespace. Returning true means an assignment never fails at the call
        /// site.
        /// </summary>
        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            if (_element.GetElement(binder.Name) is XElement ele)
            {
                ele.SetValue(value);
            }
            else
            {
                var name = XName.Get(binder.Name, _element.GetDefaultNamespace().NamespaceName);

                // For a wrapper value only an empty element with the member's name is appended;
                // the wrapper's own element is not added.
                if (value is DynamicXElementWrapper)
                {
                    _element.Add(new XElement(name));
                }
                else
                {
                    _element.Add(new XElement(name, value));
                }
            }
            return true;
        }

        /// <summary>
        /// Always succeeds: a missing child yields null rather than a binder error, so callers can
        /// test obj.child != null.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            XElement ele;
            if ((ele = _element.GetElement(binder.Name)) != null)
            {
                result = new DynamicXElementWrapper(ele);
            }
            else
            {
                result = null;
            }
            return true;
        }


        /// <summary>
        /// Returns this element and each sibling with the same name, in document order; a root
        /// element has no parent, so this throws.
        /// </summary>
        public DynamicXElementWrapperList All()
        {
            var parent = Element.Parent;
            if (parent != null)
            {
                return new DynamicXElementWrapperList(parent.Elements(Element.Name));
            }
            else { throw new Exception(string.Format("{0} is root so have not parent !", this)); }
        }


        /// <summary>
        /// Only a string cast is handled, and it returns Value, the concatenated text of all
        /// descendants. Other target types return false, and the binder then throws.
        /// </summary>
        public override bool TryConvert(System.Dynamic.ConvertBinder binder, out object result)
        {
            if (binder.Type == typeof(string))
            {
                result = _element.Value;
                return true;
            }
            result = null;
            return false;
        }

        /// <summary>
        /// A single string index names an attribute, which is updated if present or added if not;
        /// any other index shape returns false.
        /// </summary>
        public override bool TrySetIndex(System.Dynamic.SetIndexBinder binder, object[] indexes, object value)
        {
            if (indexes.Length == 1 && indexes[0] is string)
            {
                var idx = (string)indexes[0];
                XAttribute att;
                if ((att = _element.Attribute(idx)) != null)
                {
                    att.SetValue(value);
                }
                else
                {
                    _element.Add(new XAttribute(idx, value));
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike member reads, a missing attribute returns false, so obj["missing"] throws at the
        /// call site instead of giving null.
        /// </summary>
        public override bool TryGetIndex(System.Dynamic.GetIndexBinder binder, object[] indexes, out object result)
        {
            result = null;
            var flag = false;
            if (indexes.Length == 1 && indexes[0] is string)
            {
                var idx = (string)indexes[0];
                XAttribute att;
                if ((att = _element.Attribute(idx)) != null)
                {
                    result = att.Value;
                    flag = true;
                }
            }
            return flag;
        }


        /// <summary>
        /// The name is used without a namespace, unlike AddChild and TrySetMember, which use the
        /// element's default namespace.
        /// </summary>
        public void Add<T>(string name, T value)
        {
            if (value is DynamicXElementWrapper)
            {
                _element.Add(new XElement(name));
            }
            else
            {
                _element.Add(new XElement(name, value));
            }
        }


        /// <summary>
        /// Returns the new child already wrapped, so callers can keep filling it in.
        /// </summary>
        public DynamicXElementWrapper AddChild(string childName)
        {
            var childEle = new XElement(XName.Get(childName, _element.GetDefaultNamespace().NamespaceName));
            _element.Add(childEle);
            return childEle.AsDE();
        }

        public override string ToString()
        {
            return _element.ToString();
        }
    }



    public class DynamicXElementWrapperList : List<DynamicXElementWrapper>
    {
        IEnumerable<XElement> _eles;

        /// <summary>
        /// Wraps the elements eagerly, so the list reflects the sequence as it stood at
        /// construction.
        /// </summary>
        public DynamicXElementWrapperList(IEnumerable<XElement> eles)
        {
            _eles = eles;
            foreach (var ele in eles)
            {
                Add(ele.AsDE());
            }
        }
    }

}
