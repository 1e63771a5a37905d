namespace InstalatorCore.Components.DatabaseEntities.Types
{
    /// <summary>
    /// A Windows release of the catalogue's table: its rank and its build number.
    /// </summary>
    public class WindowsType
    {
        public int Id { get; set; }
        public string WindowsTypeBuild { get; set; }
    }

    /// <summary>
    /// The lowest Windows rank (WindowsType.Id) that a version runs on.
    /// </summary>
    public class Requirement
    {
        public int DesktopOSMin { get; set; }
    }
}
