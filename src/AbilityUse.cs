/*
 * Lists the situations an ability can be used in, including never.
 */
namespace BoplBotl
{
    internal enum AbilityUse
    {
        Attack = 0,
        Escape = 1,
        Self = 2,
        Never = 3,
    }
}
