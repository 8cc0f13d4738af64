/*
 * Declares seven attributes that may only be placed on properties, at most once each per property.
 * Six carry no data and mark a property by their presence alone, while DBFieldAttribute stores one
 * string given at construction.
 */
using System;

namespace NestedSet
{
    /// <summary>
    /// Inherited = false means a reflection lookup with inherit set to true does not report this
    /// attribute on an overriding property in a derived class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class IgnoreAttribute : Attribute
    {
        public IgnoreAttribute() : base()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute() : base()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute() : base()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class DBFieldAttribute : Attribute
    {
        /// <summary>
        /// A public writable field, so it can also be set as a named argument. The constructor
        /// stores any value unchecked, including null or empty.
        /// </summary>
        public string FieldName;

        public DBFieldAttribute(string fieldName)
            : base()
        {
            this.FieldName = fieldName;            
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class LeftFieldAttribute : Attribute
    {
        public LeftFieldAttribute()
            : base()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class RightFieldAttribute : Attribute
    {
        public RightFieldAttribute()
            : base()
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
    public class LevelFieldAttribute : Attribute
    {
        public LevelFieldAttribute()
            : base()
        {
        }
    }
}
