/*
 * Names a partition by id and lists its permissions as strings.
 */
using System;
using System.Collections.Generic;

namespace ProtectorNet.Auth.Abstract
{
  public class PartitionInfo
  {
    public List<String> Permissions { get; set; }
    public int Id { get; set; }
    public string Name { get; set; }
  }
}
