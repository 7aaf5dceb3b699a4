using System;
using UnityEngine;

namespace Melvezo
{
    public static class NumberH
    {
        /// <summary>
        /// Clamps a to the range b to c. If b is greater than c, the result is always c.
        /// </summary>
        public static int    Clamp( int   a, int   b,int c) { return Mathf.Min(Mathf.Max(a,b),c); }
        public static float  Clamp( float a, float b,float c) { return Mathf.Min(Mathf.Max(a,b),c); }
        /// <summary>
        /// Maps a1 from the range a..b onto b1..a2. For example, a=0, a1=5, b=10, b1=0, a2=100
        /// gives 50. If a equals b, this divides by zero.
        /// </summary>
        public static float  Proportion(float a, float a1, float b, float b1, float a2) { return b1+(a1-a) * (a2-b1) / (b-a); }
        public static double Proportion(double a, double a1, double b, double b1, double a2) { return b1+(a1 - a) * (a2 - b1) / (b - a); }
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
