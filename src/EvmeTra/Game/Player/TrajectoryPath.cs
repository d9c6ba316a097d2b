/*
 * Draws a ballistic arc from this object's position with a LineRenderer, where zero positions
 * means hidden. Show and Hide work through one-second coroutines, and the showing and hiding flags
 * guard against overlap. While positions exist, Update redraws the arc each frame from the stored
 * start point and velocity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvmeTra.Game.Player
{
    [RequireComponent(typeof(LineRenderer))]
    public class TrajectoryPath : MonoBehaviour
    {
        private LineRenderer lineRenderer;

        /// <summary>
        /// 100 points at one fixedDeltaTime each; with Unity's default 0.02 s step the arc covers 2
        /// seconds of flight.
        /// </summary>
        private int numPositions = 100;
        private bool visible;
        private Vector3 startVelocity;
        private Vector3 startPos;
        private bool showing = false;
        private bool hiding = false;

        private void Awake()
        {
            this.lineRenderer = GetComponent<LineRenderer>();
            this.lineRenderer.positionCount = 0;
        }

        public void Show(Vector3 _startVelocity, bool fast = false, Action onShow = null)
        {
            if (!fast)
            {
                this.startVelocity = _startVelocity;
                this.startPos = transform.position;

                StartCoroutine(ShowWithDelay(onShow));
            }
            else if (!this.showing && !this.hiding)
            {
                this.startVelocity = _startVelocity;
                this.startPos = transform.position;
                this.lineRenderer.positionCount = this.numPositions;
            }
        }

        private IEnumerator ShowWithDelay(Action onShow)
        {
            this.hiding = false;
            this.showing = true;

            yield return new WaitForSeconds(1f);

            this.lineRenderer.positionCount = this.numPositions;
            DrawTraject();
            this.showing = false;

            if (onShow != null)
            {
                onShow();
            }
        }

        public void Stop()
        {
            if (!this.hiding)
            {
                // While a hide is pending nothing is stopped, so the line still clears; otherwise
                // a pending delayed show is cancelled.
                StopAllCoroutines();
            }
        }

        public void Hide()
        {
            this.hiding = true;

            if (this.showing)
            {
                this.showing = false;
                StopAllCoroutines();
            }

            StartCoroutine(HideWithDelay());
        }

        private IEnumerator HideWithDelay()
        {
            yield return new WaitForSeconds(1f);

            this.lineRenderer.positionCount = 0;
            this.hiding = false;
        }

        public bool Visible
        {
            // Reports false as soon as Hide is called, a second before the line actually
            // disappears.
            get { return this.lineRenderer.positionCount > 0 && !this.hiding;}
        }

        void Update()
        {
            if (this.lineRenderer.positionCount > 0)
            {
                DrawTraject();
            }
        }

        void DrawTraject()
        {
            var position = startPos;
            var velocity = startVelocity;

            for (int i = 0; i < this.lineRenderer.positionCount; i++)
            {
                this.lineRenderer.SetPosition(i, position);

                // Velocity is updated before position, so even the second point already includes
                // one step of gravity.
                velocity += Physics.gravity * Time.fixedDeltaTime;
                position += velocity * Time.fixedDeltaTime;
            }

        }
    }
}
