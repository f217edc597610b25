/*
 * Base lifecycle for views: build with Create, tear down with Remove, and drive each frame with
 * AdvanceTime.
 */
using datas;
using UnityEngine;

namespace views {
    public abstract class View {
        public abstract void Create();
        public abstract void Remove();
        public abstract void AdvanceTime(float dt);
    }
}
