/*
 * Lists the directions an ability can be aimed, relative to a target or vertically.
 */
namespace BoplBotl
{
    internal enum AbilityAim
    {
        AtTarget = 0,
        AwayFromTarget = 1,
        Up = 2,
        Down = 3,
        None = 4,
    }
}
