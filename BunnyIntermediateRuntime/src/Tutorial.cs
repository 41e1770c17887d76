/*
 * Tutorial kinds as distinct bit values, so several can be combined in one value with bitwise OR.
 */
namespace BunnyIntermediateRuntime
{
    public enum Tutorial
    {
        None = 0x00,
        ArrowTurn = 0x01,
        Blow = 0x02,
        Burp = 0x04,
        Facedown = 0x08,
        Run = 0x10,
        Turn = 0x20,
        Yell = 0x40,
        Bwahh = 0x80,
    }
}
