/*
 * One bit per door, so doors 0 and 2 combine as 0x05.
 */
namespace ProtectorNet.Controllers.Gen1.Abstract;
using System;
[Flags]
public enum DoorFlag {
  Door0 = 0x01,
  Door1 = 0x02,
  Door2 = 0x04,
  Door3 = 0x08,
  Door4 = 0x10,
  Door5 = 0x20,
  Door6 = 0x40,
  Door7 = 0x80
}
