/*
 * Four policy display modes, numbered from zero in declared order.
 */
namespace DorroZo.Api.Models
{
    public enum BelnetiaPolicyDisplayType
    {
        Always,
        Global,
        Default,
        Site
    }
}
