// Stand-in for the game's Duckov.Modding.ModBehaviour, the base class of every mod.
namespace Duckov.Modding
{
    public abstract class ModBehaviour
    {
        // The game calls this once the mod is set up.
        public void Setup()
        {
            OnAfterSetup();
        }

        protected virtual void OnAfterSetup()
        {
        }
    }
}
