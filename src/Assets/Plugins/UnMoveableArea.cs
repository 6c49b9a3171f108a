/*
 * UnMoveRect is a plain axis-aligned rectangle. UnMoveableArea builds one in world space from its
 * transform position, shifted by CenterX and CenterY and sized by Width and Height. It also draws
 * the same outline as green gizmo lines. UnMoveableRect stays null until InitUnMoveableRect is
 * called.
 */
namespace Assets.Plugins
{
    using UnityEngine;

    public class UnMoveRect
    {
        public float MinX;
        public float MaxX;

        public float MinY;
        public float MaxY;

        public bool Contains(Vector2 pos)
        {
            // All four bounds are inclusive, so a point lying exactly on an edge counts as inside.
            // If Min is greater than Max on either axis, no point matches.
            return pos.x <= MaxX && pos.x >= MinX && pos.y <= MaxY && pos.y >= MinY;
        }
    }

    public class UnMoveableArea : MonoBehaviour
    {
        public float CenterX = 1;

        [SerializeField]
        [SetProperty("CenterY")]
        private float _centerY = 1;

        public float CenterY
        {
            get { return _centerY; }
            set { _centerY = value; }
        }

        public float Width = 1;
        public float Height = 1;

        public UnMoveRect UnMoveableRect = null;

        // Use this for initialization
        void Start()
        {

        }

        /// <summary>
        /// Each call replaces UnMoveableRect with a new instance. It uses the transform position at
        /// call time, so moving the object later leaves the stored rectangle unchanged until the
        /// next call. Example: position (2,3), offsets (1,1) and size 2×4 give center (3,4), X from
        /// 2 to 4 and Y from 2 to 6.
        /// </summary>
        public UnMoveRect InitUnMoveableRect()
        {
            UnMoveableRect = new UnMoveRect();
            var center = transform.position;
            center.x += CenterX;
            center.y += _centerY;
            UnMoveableRect.MinX = center.x - Width / 2;
            UnMoveableRect.MaxX = center.x + Width / 2;
            UnMoveableRect.MinY = center.y - Height / 2;
            UnMoveableRect.MaxY = center.y + Height / 2;
            return UnMoveableRect;
        }

        void OnDrawGizmos()
        {
            UnityEngine.Gizmos.color = Color.green;
            Vector3 posLeftDown = transform.position;
            // This is the same corner as MinX/MinY in InitUnMoveableRect. The following steps walk
            // the other corners clockwise from it.
            posLeftDown.x = posLeftDown.x + CenterX - Width / 2;
            posLeftDown.y = posLeftDown.y + _centerY - Height / 2;
            Vector3 posLeftUp = posLeftDown;
            posLeftUp.y = posLeftUp.y + Height;
            Vector3 posRightUp = posLeftUp;
            posRightUp.x = posRightUp.x + Width;
            Vector3 posRightDown = posRightUp;
            posRightDown.y = posRightDown.y - Height;
            UnityEngine.Gizmos.DrawLine(posLeftDown, posLeftUp);
            UnityEngine.Gizmos.DrawLine(posLeftUp, posRightUp);
            UnityEngine.Gizmos.DrawLine(posRightUp, posRightDown);
            UnityEngine.Gizmos.DrawLine(posRightDown, posLeftDown);
        }
    }

}
