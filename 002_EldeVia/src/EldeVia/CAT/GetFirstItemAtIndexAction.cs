/*
 * Gives GetAtIndex one concrete class per element type, and each pairs the element type with its
 * single-value and list-value wrappers. None of them adds members, so all behaviour comes from
 * GetAtIndex. Supporting another type takes one more such empty subclass with its three matching
 * type arguments.
 */
using UnityEngine;

namespace EldeVia.CAT
{
    public class GetAudioClipAtIndexAction : Values.GetAtIndex<AudioClip, Values.AudioClipValue, Values.AudioClipListValue>
    {

    }

    public class GetFloatAtIndexAction : Values.GetAtIndex<float, Values.FloatValue, Values.FloatListValue>
    {
    }

    public class GetIntegerAtIndexAction : Values.GetAtIndex<int, Values.IntegerValue, Values.IntegerListValue>
    {
    }

    public class GetLayerMaskAtIndexValue : Values.GetAtIndex<LayerMask, Values.LayerMaskValue, Values.LayerMaskListValue>
    {
    }

    public class GetQuaternionAtIndexAction : Values.GetAtIndex<Quaternion, Values.QuaternionValue, Values.QuaternionListValue>
    {
    }

    public class GetSpriteAtIndexAction : Values.GetAtIndex<Sprite, Values.SpriteValue, Values.SpriteListValue>
    {
    }

    public class GetStringAtIndexAction : Values.GetAtIndex<string, Values.StringValue, Values.StringListValue>
    {
    }

    public class GetVector2AtIndexAction : Values.GetAtIndex<Vector2, Values.Vector2Value, Values.Vector2ListValue>
    {
    }

    public class GetVector3AtIndexAction : Values.GetAtIndex<Vector3, Values.Vector3Value, Values.Vector3ListValue>
    {
    }
}
