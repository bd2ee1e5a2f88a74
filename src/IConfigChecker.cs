/*
 * Declares members to test matches, report two match flags and upgrade.
 */
namespace DalbeVel
{
    public interface IConfigChecker
    {
        bool IsMatch();

        bool CommandIsMatch { get; }

        bool DeviceConfigIsMatch { get; }

        bool Upgrade();
    }
}
