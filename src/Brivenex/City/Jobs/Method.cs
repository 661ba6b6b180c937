/*
 * Three job operations: increment, decrement and compare; INCREMENT is the default.
 */
namespace Brivenex.City.Jobs
{
    public enum Method
    {
        INCREMENT,
        DECREMENT,
        COMPARE
    }
}
