namespace WelraFenFramework.Annotations
{
  /// <summary>
  /// Specify the condition type.
  /// Set to <see cref="IS_TRUE"/> to assert that a parameter must be <see langword="true"/>
  /// Set to <see cref="IS_FALSE"/> to assert that a parameter must be <see langword="false"/>
  /// Set to <see cref="IS_NULL"/> to assert that a parameter must be null
  /// Set to <see cref="IS_NOT_NULL"/> to assert that a parameter must not be null
  /// </summary>
  public enum AssertionConditionType
  {
    /// <summary>
    /// Explicit values keep each member's number stable if members are reordered.
    /// </summary>
    IS_TRUE = 0,
    IS_FALSE = 1,
    IS_NULL = 2,
    /// <summary>
    /// IS_NULL and IS_NOT_NULL check references; IS_TRUE and IS_FALSE check bool parameters.
    /// </summary>
    IS_NOT_NULL = 3
  }
}
