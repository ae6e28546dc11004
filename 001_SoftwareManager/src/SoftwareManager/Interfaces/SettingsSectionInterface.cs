/*
 * Declares one member, WriteSettings, for each settings section to implement.
 */
namespace SoftwareManager.Interfaces
{
    public interface SettingsSectionInterface
    {
        void WriteSettings();
    }
}
