global using ProtectorNet.TaskManager;
