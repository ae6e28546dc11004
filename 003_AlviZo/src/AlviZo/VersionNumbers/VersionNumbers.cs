namespace AlviZo
{
    public static class VersionNumbers
    {
        /// <summary>
        /// The product version shown in Software Manager's title; the firewall rule that the
        /// program adds names the same version.
        /// </summary>
        public const string SoftwareManagerServiceString = "V24";
    }
}
