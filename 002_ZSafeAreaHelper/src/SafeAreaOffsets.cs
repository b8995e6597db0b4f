/*
 * Serializable set of four edge insets, in whatever units the caller uses, taken by the
 * constructor in left, right, bottom, top order.
 */
using System;
using UnityEngine;

namespace ZSafeAreaHelper
{
    [Serializable]
    public struct SafeAreaOffsets
    {
        public float left;
        public float right;
        public float bottom;
        public float top;

        public SafeAreaOffsets(float left, float right, float bottom, float top) 
        {
            this.left = left;
            this.right = right;
            this.bottom = bottom;
            this.top = top;
        }
    }
}
