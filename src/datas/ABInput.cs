/*
 * Holds a pointer's down state, its down and up flags, and a 2D position.
 */
using UnityEngine;

namespace datas
{
	public class ABInput
	{
        public bool isDown;
        public bool wasDown;
        public bool wasUp;
        public Vector2 position;
    }
}
