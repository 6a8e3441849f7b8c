/*
 * Three camera rotation settings with implicit values: Off 0, On 1, Auto 2.
 */
namespace ProtectorNet.Db
{
    public enum CameraRotateMode
    {
        Off,
        On,
        Auto
    }
}
