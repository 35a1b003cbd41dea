/*
 * Acts as a UI Graphic that forwards color assignments and color or alpha cross-fades to a list of
 * other graphics, so one transition can drive several visuals together. Each forwarding member
 * first applies the change to itself through the base class and then to every non-null graphic in
 * the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Braribex.ViveToolkit.UI
{
    public class GraphicGroup : Graphic
    {
        #region Properties

        /// <summary>
        /// When false, direct color assignments stay on this object, though cross-fades are still
        /// forwarded.
        /// </summary>
        public bool overrideColor = true;
        public List<Graphic> graphics = new List<Graphic>();

        public override Color color
        {
            get
            {
                // The getter always reports clear, so anything reading color through this property
                // sees transparent even though base.color keeps the last assigned value.
                return Color.clear;
            }
            set
            {
                base.color = value;

                if (overrideColor)
                {
                    foreach (var graphic in graphics)
                    {
                        // Null slots in the list are skipped, so an unassigned or destroyed entry
                        // does not stop the remaining graphics from updating.
                        if (graphic != null)
                        {
                            graphic.color = value;
                        }
                    }
                }
            }
        }

        #endregion



        #region Functions

        public override void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            base.CrossFadeAlpha(alpha, duration, ignoreTimeScale);

            foreach (var graphic in graphics)
            {
                if (graphic != null)
                {
                    graphic.CrossFadeAlpha(alpha, duration, ignoreTimeScale);
                }
            }
        }

        public override void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            base.CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha);

            foreach (var graphic in graphics)
            {
                if (graphic != null)
                {
                    graphic.CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha);
                }
            }
        }

        public override void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            base.CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, useRGB);

            foreach (var graphic in graphics)
            {
                if (graphic != null)
                {
                    graphic.CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, useRGB);
                }
            }
        }

        #endregion
    }
}
