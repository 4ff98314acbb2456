namespace Common.Class
{
    /// <summary>
    /// Base of a board collection that movers run into (Events). Scripts reach it like every
    /// other engine object.
    /// </summary>
    public abstract class GameObject : ScriptedClass
    {
        /// <summary>
        /// Tests the mover's box (_x to _right, _y to _bottom, in pixels) against entry _id on
        /// the mover's layer, and runs the entry when they overlap.
        /// </summary>
        /// <returns>True when the hit started loading another map.</returns>
        public abstract bool Collision(bool _isNpc, int _npcID, int _id, float _x, float _y, int _right, int _bottom, int _layer, bool _allowZoning);

        /// <summary>
        /// Tests the mover's circle (centre _x, _y) against entry _id on the mover's layer, and
        /// runs the entry when they overlap.
        /// </summary>
        /// <returns>True when the hit started loading another map.</returns>
        public abstract bool Collision(bool _isNpc, int _npcID, int _id, float _x, float _y, int _radius, int _layer, bool _allowZoning);
    }
}
