// Stand-in for the audio spatializer component (not the spatializer): it holds its mixer group.
using UnityEngine;
using UnityEngine.Audio;

public class SpatialAudioSource : MonoBehaviour
{
    public AudioMixerGroup output;
}
