/*
 * Enemy with no gimmick: each call only writes a log line, and its description reports no special
 * ability.
 */
using UnityEngine;
using Teltevel.Data;

namespace Teltevel.Enemy.Types
{
    [CreateAssetMenu(fileName = "MaestroEnemy", menuName = "Teltevel/Enemies/Maestro")]
    public class MaestroEnemy : BaseEnemy
    {
        public override void ExecuteGimmick(Core.CombatData combatData)
        {
            LogGimmick("No gimmick");
        }

        public override string GetGimmickDescription()
        {
            return "No special ability";
        }
    }
}
