global using SyleLio.TaskManager;
