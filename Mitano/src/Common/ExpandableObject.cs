using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mitano.Common
{
    /// <summary>
    /// A value with children, shown by a PropertyGrid as a tree it can expand.
    /// </summary>
    [TypeConverter(typeof(ExpandableObject.Converter))]
    public class ExpandableObject
    {
        public object Value { get; private set; }

        [Browsable(false)]
        public List<ExpandableObject> Children { get; private set; }

        public ExpandableObject(object Value)
        {
            this.Value = Value;
            Children = new List<ExpandableObject>();
        }

        public ExpandableObject AddChild(object Value)
        {
            ExpandableObject child = new ExpandableObject(Value);
            Children.Add(child);
            return child;
        }

        public override string ToString()
        {
            return Value == null ? "null" : Value.ToString();
        }

        class Converter : ExpandableObjectConverter
        {
            public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
            {
                ExpandableObject item = (ExpandableObject)value;
                PropertyDescriptor[] children = new PropertyDescriptor[item.Children.Count];
                for (int i = 0; i < children.Length; i++)
                    children[i] = new Child(string.Format("[{0}] {1}", i, item.Children[i]), item.Children[i]);
                return new PropertyDescriptorCollection(children);
            }
        }

        class Child : PropertyDescriptor
        {
            ExpandableObject child;

            public Child(string Name, ExpandableObject Child) : base(Name, null)
            {
                child = Child;
            }

            public override Type ComponentType { get { return typeof(ExpandableObject); } }
            public override bool IsReadOnly { get { return true; } }
            public override Type PropertyType { get { return typeof(ExpandableObject); } }
            public override bool CanResetValue(object component) { return false; }
            public override object GetValue(object component) { return child; }
            public override void ResetValue(object component) { }
            public override void SetValue(object component, object value) { }
            public override bool ShouldSerializeValue(object component) { return false; }
        }
    }
}
