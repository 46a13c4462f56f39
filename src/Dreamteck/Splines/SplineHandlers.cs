/*
 * Declares two delegate types with no parameters and no return value, so any parameterless void
 * method fits either.
 */
namespace Dreamteck.Splines
{
    public delegate void EmptySplineHandler();
    public delegate void SplineReachHandler();
}
