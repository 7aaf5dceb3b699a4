using System;
using UnityEngine;

namespace Melvezo
{
    public static class NumberH
    {
        /// <summary>
        /// Clamps value to the range min to max. If min is greater than max, the result is always
        /// max.
        /// </summary>
        public static int    Clamp( int   min, int   value,int max) { return Mathf.Min(Mathf.Max(min,value),max); }
        public static float  Clamp( float min, float value,float max) { return Mathf.Min(Mathf.Max(min,value),max); }
        /// <summary>
        /// Maps value from the range fromMin..fromMax onto toMin..toMax. For example, fromMin=0,
        /// value=5, fromMax=10, toMin=0, toMax=100 gives 50. If fromMin equals fromMax, this
        /// divides by zero.
        /// </summary>
        public static float  Proportion(float fromMin, float value, float fromMax, float toMin, float toMax) { return toMin+(value-fromMin) * (toMax-toMin) / (fromMax-fromMin); }
        public static double Proportion(double fromMin, double value, double fromMax, double toMin, double toMax) { return toMin+(value - fromMin) * (toMax - toMin) / (fromMax - fromMin); }
    }

    public static class EaseFunction
    {
    /// <summary>
    /// Smoothstep 3x²-2x³, mapping 0, 0.5 and 1 to 0, 0.5 and 1.
    /// </summary>
    public static float EaseInPoly(float x ) { float zx = x*x; return 3f*zx-2f*zx*x; }
    public static float EaseInSin(float x ) { return (1f-Mathf.Sin((x+0.5f)*((float)Math.PI) ))*0.5f; }
    /// <summary>
    /// Returns 0 at x=0 and 1 at x=1. With eas=1 it returns x unchanged.
    /// </summary>
    public static float EaseInOut(float x, float eas){ float ax=x*eas; return ax/(ax-x+1);}
    public static float Lerp(float a,float b,float r){return a+(b-a)*r;}
    public static double EaseInSinEx(float x,float ef,float period){ if(x<period) return -EaseInSin(x/period  )*ef;
                                                              else if(x<1f-period) return EaseInSin((x-period)/(1f-(period*2)) )*(1f+(ef*2)) -ef ;
                                                              else return 1f+EaseInSin((1f-x)/period)*ef;
                                                             }
    /// <summary>
    /// Equals target*(a/target)^halflifes, so halflifes=0 gives target and 1 gives a. a/target must
    /// be positive, or the logarithm is NaN.
    /// </summary>
    public static float HalflifeInterpolate(float target,float a,float halflifes){return target*Mathf.Exp(Mathf.Log(a/target)*halflifes );}
    }
}
