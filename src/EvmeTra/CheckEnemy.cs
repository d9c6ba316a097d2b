/*
 * Picks the nearest player or bot within the unit's look range and writes it into the shared enemy
 * data. OnStart runs FindTarget once over the player table and once over the bot table, compares
 * the two results, and stores the closer one as AttackTarget along with an IsBot flag. OnUpdate
 * only reports whether the shared enemy data says an enemy exists.
 */
using UnityEngine;
using System.Collections.Generic;
using CytaVan.Common.Utils;
using EvmeTra.App;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

namespace EvmeTra
{
    //Find nearest enemy target(Bot, Player)
    [TaskCategory("EvmeTra/Enemy")]
    [TaskIcon("Assets/Behavior Designer/Editor/Icons/{SkinColor}CheckEnemy.png")]
    public class CheckEnemy : Conditional
    {
        public BehaviorDataHolderSharedVariable dataHolder;

        public override void OnStart()
        {
            TransformDistance player, bot;
            TransformDistance monster = null;
            var isBot = false;
            player = FindTarget(dataHolder.Value.GameVars.AllPlayers);
            //Restrict for tutorial
            if (!TreesController.Instance.CanAtackPlayer)
            {
                // With player attacks disabled, the player result is dropped, so only a bot can be
                // chosen below.
                player.Transform = null;
            }

            bot = FindTarget(dataHolder.Value.GameVars.AllBots);
            if (player.Transform != null && bot.Transform != null)
            {
                // When both are found, the smaller distance wins: a player at 12 and a bot at 8
                // give the bot, with IsBot true.
                isBot = bot.Distance < player.Distance;
                monster = player.Distance < bot.Distance ? player : bot;
            }
            else if (player.Transform != null)
            {
                monster = player;
            }
            else if (bot.Transform != null)
            {
                monster = bot;
                isBot = true;
            }

            // When nothing is found, AttackTarget and IsBot keep whatever values they already
            // held.
            if (monster != null && monster.Transform != null)
            {
                dataHolder.Value.Enemy.AttackTarget = monster.Transform;
                dataHolder.Value.Enemy.IsBot = isBot;
            }
        }

        public override TaskStatus OnUpdate()
        {
            return dataHolder.Value.Enemy.Exist ? TaskStatus.Success : TaskStatus.Failure;
        }

        private TransformDistance FindTarget(Dictionary<Transform, PhotonPlayer> dictionary)
        {
            Vector3 pos = transform.root.position;
            // Starting one past LookRange means the first candidate inside the range always
            // becomes the current best.
            var nearDist = dataHolder.Value.Me.AttackSettings.LookRange + 1;
            var distanseInstance = new TransformDistance();
            Transform result = null;
            foreach (var t in dictionary)
            {
                //ignore team mate
                if (t.Key.root.name == transform.root.name) continue;
                //ignore dead target
                var tTarget = t.Key.root.GetComponent<bl_PlayerDamageManager>();
                if (tTarget != null && tTarget.IsDead) continue;
                var tTutor = t.Key.root.GetComponent<bl_AITutor>();
                // Units carrying a bl_AITutor component are never chosen.
                if (tTutor != null) continue;
                Team tTeam = dataHolder.Value.GameVars.RoomMenu.GetTeamEnum(t.Value);
                if (t.Key != null)
                {
                    // Outside FFA mode, targets on this unit's own team are skipped.
                    if (dataHolder.Value.GameVars.RoomMenu.GetGameMode != GameMode.FFA
                        && tTeam == dataHolder.Value.Me.AISync.Team) continue;

                    float dist = Vector3.Distance(t.Key.position, pos);
                    // A distance of exactly zero is skipped. Example with LookRange 20: the best
                    // starts at 21, a target at 15 replaces it, then one at 10 replaces that.
                    if (dist != 0 &&
                        dist < dataHolder.Value.Me.AttackSettings.LookRange && //radius circle
                        nearDist > dist //distance
                    )
                    {
                        nearDist = dist;
                        result = t.Key;
                        distanseInstance.Distance = nearDist;
                        distanseInstance.Transform = result;
                    }
                }
            }

            // With no match, the result has a null Transform and Distance -1, so callers test
            // Transform.
            return distanseInstance;
        }

        private class TransformDistance
        {
            public Transform Transform;
            public float Distance = -1;
        }
    }
}
