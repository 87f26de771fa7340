/*
 * Six float fields, AX, AY, AZ then WX, WY, WZ, encoded in that order.
 */
using Dahomey.Cbor.Attributes;

[CborConverter(typeof(IMUMessageConverter))]
public class IMUMessage : ProtocolMessageAbs
{
    public float AX {get; set;}
    public float AY {get; set;}
    public float AZ {get; set;}
    public float WX {get; set;}
    public float WY {get; set;}
    public float WZ {get; set;}
}
