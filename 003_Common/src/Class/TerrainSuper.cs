/*
 * An empty internal class with a no-argument constructor and no state.
 */
using DRALETEC;

using LESprite;
using DRALETEC.Common;
using Common.Class.EditorClasses;
using Common.UI;
using Common.Class;

namespace Common.Class
{
    class TerrainSuper
    {
        public TerrainSuper()
        {
        }
    }
}
