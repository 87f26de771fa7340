/*
 * Holds five driving key flags as one message. IsDifferent compares every flag with another
 * instance, and IsZero is true only when no flag is set; for example, Forward alone makes IsZero
 * false.
 */
using Dahomey.Cbor.Attributes;

[CborConverter(typeof(DriveKeyboardActionMessageConverter))]
public class DriveKeyboardActionMessage : ProtocolMessageAbs
{
    public bool Forward { get; set; }
    public bool Backward { get; set; }
    public bool Left { get; set; }
    public bool Right { get; set; }
    public bool Reset { get; set; }

    public bool IsDifferent(DriveKeyboardActionMessage other)
    {
        return (
            other.Forward != Forward
            || other.Backward != Backward
            || other.Left != Left
            || other.Right != Right
            || other.Reset != Reset
        );
    }

    public bool IsZero()
    {
        return !Forward && !Backward && !Left && !Right && !Reset;
    }
}
