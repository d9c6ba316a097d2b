using UnityEngine;

namespace EvmeTra.Game
{
    /// <summary>
    /// Точка на стіні з якої може стріляти юніт.
    /// При виборі цілі, гейм код вибирає ту що найближна до цілі
    /// </summary>
    public class WallPoint : MonoBehaviour
    {
        /// <summary>
        /// Firing points on this wall. Every entry must be assigned.
        /// </summary>
        [SerializeField]
        Transform[] _points;

        public Transform[] Points
        {
            get
            {
                return _points;
            }
        }

        void Awake()
        {

            
        }

        /// <summary>
        /// Повертає точку котра найближче до позиції
        /// </summary>
        /// <param name="fromPos"></param>
        /// <returns></returns>
        public Transform GetNearestPoint(Vector3 fromPos)
        {
            // Returns the closest point, or null when the array is empty. The strict comparison
            // keeps the first of equally distant points.
            float result = float.MaxValue;
            Transform resultPoint = null;
            foreach (var point in Points)
            {
                var dist = (point.position - fromPos).magnitude;
                if (result > dist)
                {
                    result = dist;
                    resultPoint = point;
                }
            }
            return resultPoint;
        }

        public void OnDrawGizmos()
        {
            // Draws nothing when the array is empty or its first entry is unassigned.
            if (Points == null || Points.Length == 0 || Points[0] == null)
            {
                return;
            }
            foreach (var point in Points)
            {
                Gizmos.color = Color.blue;
                Gizmos.DrawCube(point.position, new Vector3(0.3f, 0.3f, 0.3f));
            }
        }
    }
}
