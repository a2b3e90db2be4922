/// <summary>
/// The player's place and movement in the original's units: X and Y in 256ths of a tile, Z in
/// eighths of a height step (the save's position words), the heading as a 16-bit angle, the
/// horizontal speed, the vertical speed and gravity (256ths of Z per tick), and the contacts of
/// the last step (UWPlayerMotion.Contact*).
/// </summary>
public sealed class UWMotionParams
{
    public int X;
    public int Y;
    public int Z;
    public int Heading;
    public int Speed;
    public int Vz;
    public int Gravity;
    public int Contact;
}
