/*
 * Defines the base class for server-to-panel commands. Each subclass declares its packet type,
 * whether an ID byte is sent and which panel reply counts as success or failure. ToServerCommand
 * packages those declarations with the packets from the virtual GetPayloadData, which subclasses
 * override to add a payload. When the panel replies, whoever handles the reply calls
 * MarkCommandAsSuccess or MarkCommandAsFailed, and both end by raising CommandComplete. Reflection
 * helpers read and write properties tagged with InputParameterAttribute in SerializationOrder
 * order, and a length-prefixed codec turns such values into one byte blob and back.
 */
using ProtectorNet.ByteTools;
using ProtectorNet.Controllers.Gen1.Abstract;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;

namespace ProtectorNet.Controllers
{
    public abstract class CommandBase : IGen1Command
    {
        public string CommandId { get; protected set; }

        public event EventHandler<CommandSuccessfulEventArgs>? CommandSuccessful;
        public event EventHandler<CommandCompleteEventArgs>? CommandComplete;
        public event EventHandler<CommandFailedEventArgs2>? CommandFailed;

        public abstract byte CommandIdentifier { get; }
        public abstract uint PanelId { get; set; }
        public abstract bool IsAcknowledgement { get; }
        public abstract bool RequiresReponse { get; }
        public abstract PanelPacketType? SuccessResponse { get; }
        public abstract PanelPacketType? FailedResponse { get; }
        public abstract ServerPacketType PacketType { get; }
        public abstract bool HasIDByte { get; }

        /// <summary>
        /// PanelId is abstract, so this assignment runs the subclass's setter before the subclass
        /// constructor body. With a null session the assignment is skipped and the ID keeps its
        /// default of 0.
        /// </summary>
        public CommandBase(IGen1PanelSession associatedPanel)
        {
            if (associatedPanel != null)
                PanelId = associatedPanel.PanelId;
        }

        public CommandBase(uint panelId)
        {
            PanelId = panelId;
        }

        /// <summary>
        /// Packets come from the virtual GetPayloadData, so a subclass changes what is sent by
        /// overriding that method alone.
        /// </summary>
        public virtual ServerCommand ToServerCommand(IPanelSession session)
        {
            var output = new ServerCommand(PanelId, PacketType, HasIDByte, SuccessResponse,  FailedResponse);
            output.Packets = GetPayloadData(session);
            return output;
        }

        /// <summary>
        /// The default payload is a single TablePacket with routing and response-type details but
        /// no payload buffer. The acknowledgement and erase commands send exactly this.
        /// </summary>
        public virtual IEnumerable<TablePacket> GetPayloadData(IPanelSession session)
        {
            var packet = new TablePacket(PanelId, PacketType, SuccessResponse, FailedResponse, 1);

            return new List<TablePacket>{ packet };
        }

        /// <summary>
        /// A property carrying InputParameterAttribute more than once contributes one value per
        /// attribute, because SelectMany yields one entry per attribute.
        /// </summary>
        private object[] GetInputParamValues()
        {
            var paramaters = new List<object>();
            var orderedAttributes = GetType().GetProperties()
                                               .Cast<PropertyInfo>()
                                               .SelectMany(pi => pi.GetCustomAttributes(typeof(InputParameterAttribute), true).Cast<InputParameterAttribute>(),
                                                                (pi, att) => new { Propery = pi, Order = att.SerializationOrder, PropType = att.ParamaterType }).OrderBy(a => a.Order);

            foreach (var parameterInfo in orderedAttributes) 
            {
                var value = parameterInfo.Propery.GetValue(this, null);
                paramaters.Add(value);
            }

            return paramaters.ToArray();
        }

        /// <summary>
        /// Assigns values by position to the same ordered property list that GetInputParamValues
        /// reads. The array must hold at least one value per attribute, or the indexing throws.
        /// </summary>
        private static void ProcessAndAssignParamaters(CommandBase command, object[] inputParamaters)
        {
            var orderedAttributes = command.GetType().GetProperties()
                                               .Cast<PropertyInfo>()
                                               .SelectMany(pi => pi.GetCustomAttributes(typeof(InputParameterAttribute), true).Cast<InputParameterAttribute>(),
                                                                (pi, att) => new { Propery = pi, Order = att.SerializationOrder, PropType = att.ParamaterType }).OrderBy(a => a.Order);

            int index = 0;
            foreach (var parameterInfo in orderedAttributes)
            {
                parameterInfo.Propery.SetValue(command, inputParamaters[index]);
                index += 1;
            }
        }

        /// <summary>
        /// Writes each non-null item as a 4-byte length in BitConverter's host byte order, followed
        /// by the item's DataContractSerializer XML for its runtime type. A null item writes
        /// only a zero length. Example: items of 120 and 80 bytes give a 4+120+4+80 =
        /// 208-byte blob.
        /// </summary>
        public static byte[] SerializeObjectArray(object[] data)
        {
            using (var stream = new MemoryStream())
            {
                foreach (var item in data)
                {
                    if (item != null)
                    {
                        var serializer = new DataContractSerializer(item.GetType());
                        byte[] bytes = null;
                        using (var ms = new MemoryStream())
                        {
                            serializer.WriteObject(ms, item);
                            bytes = ms.ToArray();
                        }
                        var sizeBytes = BitConverter.GetBytes(bytes.Length);
                        stream.Write(sizeBytes, 0, sizeBytes.Length);
                        stream.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        var zeroBytes = BitConverter.GetBytes(0);
                        stream.Write(zeroBytes, 0, zeroBytes.Length);
                    }
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Fills one slot per attributed property and deserializes each record with the attribute's
        /// declared ParamaterType rather than a runtime type. A null blob is treated as empty,
        /// which returns an array of nulls.
        /// </summary>
        private static object[] DeserializeObjectArray(Type commandType, byte[] rawData)
        {
            if (rawData == null)
                rawData = new byte[] { };

            var types = commandType.GetProperties()
                                               .Cast<PropertyInfo>()
                                               .SelectMany(pi => pi.GetCustomAttributes(typeof(InputParameterAttribute), true).Cast<InputParameterAttribute>(),
                                                                (pi, att) => new { Propery = pi, Order = att.SerializationOrder, PropType = att.ParamaterType })
                                                                .OrderBy(a => a.Order).ToArray();
            var outputParms = new object[types.Length];

            int index = 0;
            int objectCount = 0;
            while (index < rawData.Length)
            {
                // The blob must hold no more records than there are attributed properties, or
                // types[objectCount] is out of range.
                var size = BitConverter.ToInt32(rawData, index);
                // A zero length leaves the slot null but still moves on to the next slot.
                if (size > 0)
                {
                    var bytes = rawData.Skip(index + 4).Take(size).ToArray();
                    var serializer = new DataContractSerializer(types[objectCount].PropType);

                    using (var ms = new MemoryStream(bytes))
                    {
                        outputParms[objectCount] = serializer.ReadObject(ms);
                    }
                }

                // With records of 120 and 80 bytes, index goes 0, then 124, then 208.
                index += size + 4;
                objectCount++;
            }
            
            return outputParms;
        }

        /// <summary>
        /// CommandFailed is raised before CommandComplete, so completion listeners run after
        /// failure listeners. Neither mark method checks whether the other has already run.
        /// </summary>
        public void MarkCommandAsFailed(string reason)
        {
            CommandFailed?.Invoke(this, new CommandFailedEventArgs2(reason));
            CommandComplete?.Invoke(this, new CommandCompleteEventArgs());
        }

        /// <summary>
        /// Uses the same order as the failure path: CommandSuccessful first, then CommandComplete.
        /// </summary>
        public void MarkCommandAsSuccess()
        {
            CommandSuccessful?.Invoke(this, new CommandSuccessfulEventArgs());
            CommandComplete?.Invoke(this, new CommandCompleteEventArgs());
        }

        public void Dispose()
        {
            this.RemoveHandlerFromEvent(this.CommandFailed);
            this.RemoveHandlerFromEvent(this.CommandSuccessful);
            this.RemoveHandlerFromEvent(this.CommandComplete);
            this.CommandFailed = null;
            this.CommandSuccessful = null;
            this.CommandComplete = null;
        }
        
        private void RemoveHandlerFromEvent<T>(EventHandler<T> eventObj) where T : System.EventArgs
        {
            if (eventObj != null)
            {
                foreach (var d in eventObj.GetInvocationList())
                {
                    eventObj -= (EventHandler<T>)d;
                }
            }
        }
    }
}
