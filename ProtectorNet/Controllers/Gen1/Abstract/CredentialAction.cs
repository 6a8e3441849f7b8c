/*
 * Extra handling for a credential; NONE, value 0, is the default.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;

using System.ComponentModel;


public enum CredentialAction {
  NONE = 0,
  [Description("Adding User as UAPM to support Double Swipe/Single Swipe to Lock/Unlock Locksets")]
  PASSAGEMODE = 1,
}
