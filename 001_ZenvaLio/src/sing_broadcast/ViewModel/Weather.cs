/*
 * Enumerates a weather filter in which All, the zero default, precedes Fine and Cloudy.
 */
namespace sing_broadcast.ViewModel
{
    public enum Weather
    {
        All,
        Fine,
        Cloudy
    }
}
