/*
 * Lists reasons for a negative acknowledgement, stored as a byte starting at zero.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

public enum NackReasonCode : byte
{
    AbortAndResend,
    FailurePlaceHolder
}
