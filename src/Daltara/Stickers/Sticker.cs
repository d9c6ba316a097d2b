/*
 * Stores a sticker's name, frame textures, playback rate, repeat count and index as a
 * ScriptableObject asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Daltara.Stickers
{
    public class Sticker : ScriptableObject
    {
        public string Name;
        public int Repetitions;
        public int Index;
        public bool Sequence;
        public int Fps = 15;
        public List<Texture2D> Frames;

        public void CopyFrom(Sticker sticker, int i)
        {
            // Sets the Unity object name too; Frames is assigned by reference, so both stickers
            // share one list.
            name = sticker.Name;
            Name = sticker.Name;
            Fps = sticker.Fps;
            Repetitions = sticker.Repetitions;
            Index = i;
            Sequence = sticker.Sequence;
            Frames = sticker.Frames;
        }
    }
}
