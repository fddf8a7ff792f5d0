using System.Reflection;

// The game's part: load the enabled mods by assembly name, then set up this mod.
foreach (string modName in args)
{
    Assembly.Load(modName);
}
new VAEDevKit.ModBehaviour().Setup();
