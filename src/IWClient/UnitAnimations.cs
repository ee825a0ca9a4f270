/*
 * Keeps one static list of short-lived unit effects, draws them each frame, and drops each one
 * 3000 ms after it starts. AddNewUnitAnimation first removes any effect already on the same cell,
 * so a cell shows at most one. DrawUnitAnimations calls every effect's _draw and then removes the
 * expired ones; EndAllAnimations empties the list. Each subclass sets its cell and start time in
 * its constructor and fades its sprites from full to zero alpha.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using LOL;

namespace IWClient
{
    public abstract class UnitAnimation
    {
        /// <summary>
        /// Shared by all subclasses; it holds UnitAnimation objects, which are cast back on each
        /// read.
        /// </summary>
        private static ArrayList _unitAnimations = new ArrayList();

        protected DateTime _timeAnimationStarted;
        protected int _x;
        protected int _y;

        public static void AddNewUnitAnimation(UnitAnimation unitAnimation)
        {
            _endAnimationForLocation(unitAnimation._x, unitAnimation._y);
            _unitAnimations.Add(unitAnimation);
        }

        public static void DrawUnitAnimations()
        {
            UnitAnimation tmpUnitAnimation = null;
            // The snapshot is taken before drawing, and the removal loop enumerates it. Removing
            // from _unitAnimations while enumerating that same list would make the ArrayList
            // enumerator throw.
            ArrayList tmpArrayList = new ArrayList(_unitAnimations);
            foreach (Object unitAnimation in _unitAnimations)
            {
                if (unitAnimation == null) continue;
                tmpUnitAnimation = (UnitAnimation)unitAnimation;
                tmpUnitAnimation._draw();
                
            }
            foreach (Object unitAnimation in tmpArrayList)
            {
                if (unitAnimation == null) continue;
                tmpUnitAnimation = (UnitAnimation)unitAnimation;
                if (tmpUnitAnimation._checkForExpiration()) _unitAnimations.Remove(tmpUnitAnimation);
            }
            _unitAnimations.TrimToSize();
        }

        public static void EndAllAnimations()
        {
            _unitAnimations.Clear();
        }

        public UnitAnimation()
        {

        }

        protected abstract void _draw();

        /// <summary>
        /// For example, 1500 ms gives 0.5 and the effect stays, while 3000 ms gives 1.0 and it is
        /// removed. A subclass that never sets the start time measures from DateTime's default
        /// value and is removed on the first draw pass.
        /// </summary>
        protected bool _checkForExpiration()
        {
            TimeSpan elapsed = DateTime.Now - _timeAnimationStarted;
            double percentComplete = elapsed.TotalMilliseconds / 3000.0f;
            
            if (percentComplete >= 1.0f) return true;
            return false;
        }

        /// <summary>
        /// Matches on cell coordinates only, so a new animation of any kind replaces every older
        /// one on that cell.
        /// </summary>
        private static void _endAnimationForLocation(int x, int y)
        {
            UnitAnimation tmpUnitAnimation = null;
            ArrayList tmpArrayList = new ArrayList(_unitAnimations);
            foreach (Object unitAnimation in tmpArrayList)
            {
                if (unitAnimation == null) continue;
                tmpUnitAnimation = (UnitAnimation)unitAnimation;
                if (tmpUnitAnimation._x == x && tmpUnitAnimation._y == y) _unitAnimations.Remove(tmpUnitAnimation);
            }
            _unitAnimations.TrimToSize();
        }
    }

    public class UnitDeathAnimation : UnitAnimation
    {
        private UnitType _unitType;
        private int _playerNum;
        private bool _wasSpent;

        public UnitDeathAnimation(int x, int y, UnitType unitType, int playerNum, bool wasSpent)
        {
            _x = x;
            _y = y;
            _unitType = unitType;
            _playerNum = playerNum;
            _wasSpent = wasSpent;
            _timeAnimationStarted = DateTime.Now;
        }



        protected override void _draw()
        {
            TimeSpan elapsed = DateTime.Now - _timeAnimationStarted;
            double percentComplete = elapsed.TotalMilliseconds / 3000.0f;

            int playerColor = Color.White.ToArgb();
            // There are two frames per unit image; for example, UnitImageNum 5 with IdleFrame 1
            // gives tile 11.
            int tileNum = (_unitType.UnitImageNum * 2) + (GameInProgress.ThisGame.IdleFrame);

            // Spent units get a mid-gray tint instead of white, and player 2's sprite is mirrored
            // by the -1 flip factor.
            if (_wasSpent) playerColor = Color.FromArgb(255, 128, 128, 128).ToArgb();

            float flipped = 1.0f;

            if (_playerNum == 2)
            {
                flipped = -1.0f;
            }

            // Alpha is (1 - percentComplete) * 255, truncated: 127 at 1500 ms, falling to 0 as the
            // effect expires. The unit sprite is placed through GameMap's cell-to-screen mapping,
            // while the overlay tile sits at 40 pixels per cell.
            if (percentComplete < 1.0f)
            {
                // The sprite sheet is chosen by the unit's race ID and the player number.
                Global.DrawingWrapper.SpriteBegin("UnitTiles_" + _unitType.Race.ID + "_Player" + _playerNum);
                Global.DrawingWrapper.DrawSpriteTile(tileNum, flipped, GameMap.GetXMapLocationForMapCell(_x), GameMap.GetYMapLocationForMapCell(_y), playerColor, (int)((1.0 - percentComplete) * 255));
                Global.DrawingWrapper.SpriteEnd();

                Global.DrawingWrapper.SpriteBegin("MiscGraphics");
                Global.DrawingWrapper.DrawSpriteTile(0, 1.0f, _x * 40, _y * 40, Color.White.ToArgb(), (int)((1.0 - percentComplete) * 255));
                Global.DrawingWrapper.SpriteEnd();
            }
            
            return;
        }
    }

    public class UnitAttackAnimation : UnitAnimation
    {

        public UnitAttackAnimation(int x, int y)
        {
            _x = x;
            _y = y;
            _timeAnimationStarted = DateTime.Now;
        }

        protected override void _draw()
        {
            TimeSpan elapsed = DateTime.Now - _timeAnimationStarted;
            double percentComplete = elapsed.TotalMilliseconds / 3000.0f;

            if (percentComplete < 1.0f)
            {
                Global.DrawingWrapper.SpriteBegin("MiscGraphics");
                // Uses the same fade and placement as the death overlay, with MiscGraphics tile 3.
                Global.DrawingWrapper.DrawSpriteTile(3, 1.0f, _x * 40, _y * 40, Color.White.ToArgb(), (int)((1.0 - percentComplete) * 255));
                Global.DrawingWrapper.SpriteEnd();
            }
            return;
        }
    }

    public class UnitTargettedAnimation : UnitAnimation
    {

        public UnitTargettedAnimation(int x, int y)
        {
            _x = x;
            _y = y;
            _timeAnimationStarted = DateTime.Now;
        }

        protected override void _draw()
        {
            TimeSpan elapsed = DateTime.Now - _timeAnimationStarted;
            double percentComplete = (double)elapsed.TotalMilliseconds / 3000.0;

            if (percentComplete < 1.0)
            {
                Global.DrawingWrapper.SpriteBegin("MiscGraphics");
                // Uses the same fade and placement as the attack effect, with MiscGraphics tile 4.
                Global.DrawingWrapper.DrawSpriteTile(4, 1.0f, _x * 40, _y * 40, Color.White.ToArgb(), (int)((1.0 - percentComplete) * 255));
                Global.DrawingWrapper.SpriteEnd();
            }
            return;
        }
    }
}
