using System;

namespace WelraFenFramework.Annotations
{
  [Flags]
  public enum ImplicitUseTargetFlags
  {
    /// <summary>
    /// Default and Itself share value 1, so they are indistinguishable at run time.
    /// </summary>
    Default = 1,
    Itself = 1,
    Members = 2,
    /// <summary>
    /// Value 3, covering both the marked entity and its members.
    /// </summary>
    WithMembers = Itself | Members
  }

  [Flags]
  public enum ImplicitUseKindFlags
  {
    /// <summary>
    /// Value 7, Access, Assign and InstantiatedWithFixedConstructorSignature; it leaves out
    /// InstantiatedNoFixedConstructorSignature (8).
    /// </summary>
    Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
    /// <summary>Only entity marked with attribute considered used</summary>
    Access = 1,
    /// <summary>Indicates implicit assignment to a member</summary>
    Assign = 2,
    /// <summary>
    /// Indicates implicit instantiation of a type with fixed constructor signature. 
    /// That means any unused constructor parameters won't be reported as such.
    /// </summary>
    InstantiatedWithFixedConstructorSignature = 4,
    /// <summary>Indicates implicit instantiation of a type</summary>
    InstantiatedNoFixedConstructorSignature = 8
  }
}
