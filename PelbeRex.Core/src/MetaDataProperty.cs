using System.Collections.ObjectModel;
using PelbeRex.Core.Properties;

namespace PelbeRex.Core
{
    /// <summary>
    /// Represents a property that is used by meta data classes
    /// </summary>
    /// <remarks>
    /// Properties are managed by the MetaDataPropertyCollection class.
    /// </remarks>
    public sealed class MetaDataProperty
    {
        private string NameField;

        /// <summary>
        /// Gets or sets the name of the property
        /// </summary>
        /// <value>The name of the property</value>
        public string Name { get { return NameField; } set { NameField = value; } }

        private string ValueField;

        /// <summary>
        /// Gets or sets the value of the property
        /// </summary>
        /// <value>The value of the property</value>
        public string Value { get { return ValueField; } set { ValueField = value; } }
        
        /// <summary>
        /// Instantiates a new MetaDataProperty object
        /// </summary>
        /// <param name="name">Property name</param>
        /// <param name="value">Property value</param>
        public MetaDataProperty(string name, string value)
        {
            this.Name = name;
            this.Value = value;
        }

    }

    /// <summary>
    /// A collection that represents the MetaDataProperty objects
    /// </summary>
    public sealed class MetaDataPropertyCollection : KeyedCollection<string, MetaDataProperty>
    {
        /// <summary>
        /// Determines whether a specified property exists
        /// </summary>
        /// <param name="name">Property name</param>
        /// <returns>Returns a boolean value depending on whether the specified property exists</returns>
        public bool PropertyExists(string name)
        {
            return this.Contains(name);
        }

        /// <summary>
        /// Gets the property as a boolean value
        /// </summary>
        /// <param name="name">Property name</param>
        /// <returns>Property value</returns>
        public bool GetBooleanProperty(string name)
        {
            return GetBooleanPropertyInternal(name);
        }

        /// <summary>
        /// Gets the Name Property of an object in the collection
        /// </summary>
        /// <param name="item">Collection item</param>
        /// <returns>Name Property of the collection item</returns>
        protected override string GetKeyForItem(MetaDataProperty item)
        {
            return item.Name;
        }

        /// <summary>
        /// A missing property reads as false. Only the exact strings "True" and "False" are
        /// accepted. Other text, such as "true" or "1", throws an argument exception naming the
        /// property.
        /// </summary>
        private bool GetBooleanPropertyInternal(string name)
        {
            if (!PropertyExists(name))
            {
                return false;
            }
            else
            {
                string str = this[name].Value;

                if (str == "True")
                {
                    return true;
                }
                else if (str == "False")
                {
                    return false;
                }
                else
                {
                    CoreShared.ThrowArgumentException(Resources.CORE_METADATA_PROPERTY_INVALID, new object[] { name });
                    // Reached only if the throw helper returns without throwing. It keeps the
                    // method compiling on every path.
                    return false;
                }
            }
        }

    }
}
