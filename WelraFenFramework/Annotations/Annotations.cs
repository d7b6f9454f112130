namespace WelraFenFramework.Annotations
{
    using System;

    /// <summary>
    /// Indicates the type of parameter usage expected by a function.
    /// </summary>
    public enum AssertionConditionType
    {
        /// <summary>
        /// Indicates that the marked parameter should be evaluated to true.
        /// </summary>
        IS_TRUE,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to false.
        /// </summary>
        IS_FALSE,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to null value.
        /// </summary>
        IS_NULL,

        /// <summary>
        /// Indicates that the marked parameter should be evaluated to not null value.
        /// </summary>
        IS_NOT_NULL,
    }

    /// <summary>
    /// Indicates the kinds of entity implicit use.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is 7, the sum of Access (1), Assign (2) and
        /// InstantiatedWithFixedConstructorSignature (4).
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4, 
        InstantiatedNoFixedConstructorSignature = 8,
    }

    /// <summary>
    /// Indicates what the parameter is used for.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,

        Read = 1,

        ModifyExistingContent = 2,
        
        /// <summary>
        /// UpdatedContent is 6, so it includes ModifyExistingContent; testing for that flag is true
        /// for both.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4,
    }

    /// <summary>
    /// Indicates the target of the marked symbol (type or member) is implicitly used.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 1,
        Members = 2,
        /// <summary>
        /// WithMembers is 3, both Itself and Members.
        /// </summary>
        WithMembers = Itself | Members
    }
}

namespace WelraFenFramework.Annotations
{
    using System;

    /// <summary>
    /// Names the table or view a model class maps to; read by DatabaseContext and DatabaseEditor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DatabaseModel : Attribute
    {
        public DatabaseModel(string table)
        {
            Table = table;
        }

        public string Table { get; }
    }

    /// <summary>
    /// The fields that identify a row when no key value is known (DatabaseEditor.SelectOne&lt;T&gt;).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class UniqueIndex : Attribute
    {
        public UniqueIndex(params string[] fields)
        {
            Fields = fields;
        }

        public string[] Fields { get; }
    }

    /// <summary>
    /// A property whose null value is written as NULL instead of being left out of an insert.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class CanBeNullAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks the method that raises PropertyChanged.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
