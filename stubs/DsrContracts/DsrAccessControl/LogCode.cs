// Stands in for the svcutil-generated data contract LogCode of the DSR AccessControlInterface (http://xml.assaabloy.com/dsr/2.0),
// whose service description is not in the first commit: only the members the project's code uses.
namespace ProtectorNet.Locksets.SolriRex.Services.DsrAccessControl {
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://xml.assaabloy.com/dsr/2.0")]
    public enum LogCode {
        A20A,
        A20B,
        A20E,
        A20F,
        A211,
        A212,
        A215,
        A220010,
        A220020,
        A224,
        A226,
        A229,
        A22B,
        A230,
        A231,
        A254,
        A2A,
        A2DEF,
        A2F0,
        A301,
        A302,
        A304,
        IO60,
        IO70,
        IO71,
        IO72,
        USER_ACCESS_APPROVED,
    }
}
