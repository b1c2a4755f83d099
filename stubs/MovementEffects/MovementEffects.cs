// Stand-in for the MovementEffects coroutine library: the app only imports its namespace, so it holds
// one empty internal type for the using directive to name.
namespace MovementEffects
{
    internal static class Placeholder
    {
    }
}
