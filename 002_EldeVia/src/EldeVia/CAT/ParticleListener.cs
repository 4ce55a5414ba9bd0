/*
 * Relays Unity's OnParticleTrigger message as an OnParticleTrigger event that carries this
 * listener.
 */
using UnityEngine;

namespace EldeVia.CAT
{
    public class ParticleListener : CATEventManager
    {
        void OnParticleTrigger()
        {
            FireEvent("OnParticleTrigger", this);
        }
    }
}
