namespace PELRARA
{
    /// <summary>
    /// A drive found by the sign-in window's removable-media check (it only keeps lists of these).
    /// </summary>
    public class DrivesClass
    {
    }
}
