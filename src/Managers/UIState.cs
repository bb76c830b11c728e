/*
 * Names the five UI screens the game switches between: menu, combat, shop, victory and lose.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using Cysharp.Threading.Tasks;
using Teltevel.Data;
using Teltevel.Core;
using Teltevel.UI;

namespace Teltevel.Managers
{
    public enum UIState
    {
        Menu,
        Combat,
        Shop,
        Victory,
        Lose
    }
}
