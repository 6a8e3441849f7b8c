using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ProtectorNet.Config.Abstract;
using ProtectorNet.Obsidian.Features.OpenAI;

namespace ProtectorNet.Obsidian
{
    /// <summary>
    /// Provides methods for saving, deleting, querying chat history.
    /// </summary>
    public class ChatHistoryStore
    {
        private readonly IPathLocator _pathLocator;
        private readonly ILogger<ChatHistoryStore> _logger;
        private static readonly object _fileLock = new object();

        public ChatHistoryStore(IPathLocator pathLocator, ILogger<ChatHistoryStore> logger)
        {
            _pathLocator = pathLocator;
            _logger = logger;
        }

        /// <summary>
        /// Saves the chat history to a file. Returns true if the chat history was successfully saved, false otherwise.
        /// </summary>
        /// <param name="chatHistory"></param>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public bool Save(ChatHistory chatHistory, Guid tenantId)
        {
            try
            {

                lock (_fileLock)
                {
                    var chatHistories = ReadChatHistoryFromFile(tenantId); // Read existing chat history
                    chatHistories.Add(chatHistory); // Add new chat history
                    return WriteChatHistoryToFile(tenantId, chatHistories); // Write the updated chat history to the file
                }
            
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return false;
            } 
        }

        /// <summary>
        /// Deletes a chat history from the file. Returns true if the chat history was successfully deleted, false otherwise.
        /// </summary>
        /// <param name="adminId"></param>
        /// <param name="tenantId"></param>
        /// <param name="chatHistoryId"></param>
        /// <returns></returns>
        public bool DeleteChatHistory(int adminId, Guid tenantId, string chatHistoryId)
        {
            try
            {
                lock (_fileLock)
                {
                    List<ChatHistory> chatHistories = ReadChatHistoryFromFile(tenantId); // Read existing chat history
                    if (chatHistories.Count() > 0) // Check if there are any chat history
                    {
                        ChatHistory? chatHistory = chatHistories.Where(e => e.ChatHistoryId == chatHistoryId && e.AdministratorId == adminId).FirstOrDefault(); // Find the chat history to delete for the admin

                        if (chatHistory != null)
                        {
                            chatHistories.Remove(chatHistory); // Remove the chat history
                            return WriteChatHistoryToFile(tenantId, chatHistories); // Write the updated chat history to the file
                        }
                    }
                    return false; // Return false if the chat history was not found
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return false; // Return false if there was an error deleting the chat history
            }
        }

        /// <summary>
        /// Updates the chat history in the file. Returns true if the chat history was successfully updated, false otherwise.
        /// </summary>
        /// <param name="adminId"></param>
        /// <param name="tenantId"></param>
        /// <param name="chatHistoryId"></param>
        /// <param name="updateChatHistory"></param>
        /// <returns></returns>
        public bool UpdateChatHistory(int adminId, Guid tenantId, string chatHistoryId, ChatHistory updateChatHistory)
        {
            try
            {
                lock (_fileLock)
                {
                    List<ChatHistory> chatHistories = ReadChatHistoryFromFile(tenantId); // Read existing chat history
                    if (chatHistories != null && chatHistories.Count() > 0) // Check if there are any chat history
                    {
                        ChatHistory? chatHistory = chatHistories.Where(e => e.ChatHistoryId == chatHistoryId && e.AdministratorId == adminId).FirstOrDefault(); // Find the chat history to update for the admin

                        if(chatHistory != null)
                        {
                            chatHistories.Remove(chatHistory);  // Remove the existing chat history
                            chatHistories.Add(updateChatHistory);   // Add the updated chat history
                            return WriteChatHistoryToFile(tenantId, chatHistories); // Write the updated chat history to the file
                        }
                    }
                    return false; // Return false if the chat history was not found
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return false; // Return false if there was an error updating the chat history
            }
        }

        /// <summary>
        /// Queries the chat history for a specific admin and tenant. Returns a list of chat history.
        /// </summary>
        /// <param name="adminId"></param>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public List<ChatHistory> QueryChatHistoryForAdmin(int adminId, Guid tenantId)
        {
            try
            {
                if(string.IsNullOrEmpty(tenantId.ToString()))
                {
                    return new List<ChatHistory>();
                }
                List<ChatHistory> chatHistories;
                lock (_fileLock)
                    chatHistories = ReadChatHistoryFromFile(tenantId);
                if (chatHistories != null && chatHistories.Count() > 0)
                {
                    var adminChatHistory = chatHistories.Where(e => e.AdministratorId == adminId);
                    if(adminChatHistory != null && adminChatHistory.Count() > 0)
                    {
                        return adminChatHistory.ToList();
                    }
                }
                return new List<ChatHistory>();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes the chat history to a file.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="history"></param>
        /// <returns></returns>
        private bool WriteChatHistoryToFile(Guid tenantId, List<ChatHistory> history)
        {
            try
            {
                string fileName = "chatHistory-" + tenantId + ".txt"; // Set filename to chatHistory-TenantGuid.txt

                string filePath = Path.Combine(_pathLocator.WebServerPath, fileName); // Set the path to the web server path

                if (!File.Exists(filePath)) // Check if the file does not exist
                    File.Create(filePath).Dispose(); // Create the file if it doesn't exist

                // Open the file for writing and override the content
                using (FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (StreamWriter writer = new StreamWriter(file))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    serializer.Serialize(writer, history, typeof(ChatHistory)); // Serialize the chat history and write it to the file using JSON
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the chat history from the file. Returns a list of chat history.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        private List<ChatHistory> ReadChatHistoryFromFile(Guid tenantId)
        {
            try
            {
                string fileName = "chatHistory-" + tenantId + ".txt"; // Set filename to chatHistory-TenantGuid.txt

                string filePath = Path.Combine(_pathLocator.WebServerPath, fileName); // Set the path to the web server path

                if (!File.Exists(filePath)) // Check if the file does not exist
                    File.Create(filePath).Dispose(); // Create the file if it doesn't exist

                string jsonString = File.ReadAllText(filePath); // Read the content of the file

                List<ChatHistory> deserializedHistory = JsonConvert.DeserializeObject<List<ChatHistory>>(jsonString) ?? new List<ChatHistory>(); // Deserialize the JSON string and return a list of chat history
                return deserializedHistory;
            }
            catch(Exception ex)
            {
                _logger.LogError(ex.Message);
                throw;
            }
        }

        public class ChatHistory
        {
            /// <summary>
            /// Gets or sets the string Id of the chat history.
            /// </summary>
            public string ChatHistoryId { get; set; }

            /// <summary>
            /// Gets or sets the Admin Id.
            /// </summary>
            public int AdministratorId { get; set; }

            /// <summary>
            /// Gets or sets the chat history title.
            /// </summary>
            public string ChatTitle { get; set; }

            /// <summary>
            /// Gets or sets the chat JSON that contains the requested message, and the replied message from the AI.
            /// </summary>
            public string? ChatJSON { get; set; }

            /// <summary>
            /// Gets or sets the date the chat history was created.
            /// </summary>
            public DateTime CreatedAt { get; set; }
        }
    }
}
