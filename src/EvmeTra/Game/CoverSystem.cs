/*
 * Singleton that collects the active CoverNode components found when OnCreate runs and answers
 * queries for a cover node relative to an NPC and a target. GetOptimalNode considers only nodes
 * near the target and favours those close to the NPC and far from the target. GetNearestNode
 * considers only nodes near the NPC and picks the one farthest from the target. Nodes created
 * after OnCreate are not in the list.
 */
using System.Collections.Generic;
using UnityEngine;
using CytaVan.Common.Utils.Singleton;

namespace EvmeTra.Game {
    public class CoverSystem : MonoSingleton<CoverSystem> {
        private List<CoverNode> _nodes;
        protected override void OnCreate() {
            CoverNode[] a = GameObject.FindObjectsOfType<CoverNode>();
            _nodes = new List<CoverNode>( a );
        }

        public CoverNode GetOptimalNode( Transform baseTransform, Transform targetTransform, float optimalDistance ) {
            if ( targetTransform == null )
                return null;
            Vector3 position = targetTransform.position;
            Vector3 npcPosition = baseTransform.position;
            float resMagnitude = float.MaxValue;

            CoverNode resNode = null;
            foreach ( CoverNode node in _nodes ) {       
                float targetMagnitude = Vector3.SqrMagnitude( position - node.Transform.position );
                // Squared distances are compared, so an optimalDistance of 10 admits nodes whose
                // squared distance to the target is at most 100.
                if ( targetMagnitude <= optimalDistance * optimalDistance ) {
                    // Score is the squared distance to the NPC minus the squared distance to the
                    // target, and the lowest score wins; e.g. a node 3 from the NPC and 8 from the
                    // target scores 9 - 64 = -55 and beats a node 5 and 6 away, which scores 25 -
                    // 36 = -11.
                    float npcMagnitude = Vector3.SqrMagnitude( npcPosition - node.Transform.position ) - targetMagnitude;
                    if ( npcMagnitude < resMagnitude ) {
                        resNode = node;
                        resMagnitude = npcMagnitude;
                    }
                }
            }
            return resNode;
        }

        public CoverNode GetNearestNode( Transform baseTransform, Transform targetTransform, float distance ) {
            if ( targetTransform == null )
                return null;
            Vector3 position = targetTransform.position;
            Vector3 npcPosition = baseTransform.position;
            // Starting at float.MinValue lets the first node inside the radius win, even one
            // sitting exactly on the target.
            float resMagnitude = float.MinValue;

            CoverNode resNode = null;
            foreach ( CoverNode node in _nodes ) {
                float npcMagnitude = Vector3.SqrMagnitude( npcPosition - node.Transform.position );
                // Only nodes within distance of the NPC are considered; among them the node with
                // the largest squared distance from the target is kept.
                if ( npcMagnitude <= distance * distance ) {
                    float targetMagnitude = Vector3.SqrMagnitude( position - node.Transform.position );
                    if ( targetMagnitude > resMagnitude ) {
                        resNode = node;
                        resMagnitude = targetMagnitude;
                    }
                }
            }
            return resNode;
        }
    }
}
