/// <summary>
/// Which wheels WheelDrive_HN drives. SetupCar saves it as its int value, so the order must not
/// change.
/// </summary>
public enum DriveType_HN
{
    RearWheelDrive,
    FrontWheelDrive,
    AllWheelDrive
}
