/*
 * Specializes AddToList for AudioClip elements; the constructor defaults value to an
 * AudioClipValue built with CATargetType.Owner.
 */
using UnityEngine;
using EldeVia.CAT.Values;

namespace EldeVia.CAT
{
    public class AddToAudioClipListAction : AddToList<AudioClip, AudioClipValue, AudioClipListValue>
    {
        public AddToAudioClipListAction()
        {
            value = new AudioClipValue(CATargetType.Owner);
        }
    }
}
