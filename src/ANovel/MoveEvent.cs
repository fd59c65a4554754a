/*
 * Moves a GraphicLayer along points stored as flat left, top, opacity triples. update accumulates
 * time, turns it into eased overall progress and calls moveFunc with a time inside the whole path.
 * normalMove interpolates linearly inside the current segment. splineMove uses setSpline's
 * coefficients for left and top while opacity stays linear. moveFunc must be set before update
 * sees positive time, and setSpline must run before splineMove.
 */
using System.Collections.Generic;

namespace ANovel
{
    public delegate void MoveFunc( float timer );

    /// <summary>
    /// レイヤーを点(left,top,opacity)の並びに沿って動かすイベント
    /// limitTimeは1区間の時間、accelで加減速、splineで曲線
    /// </summary>
    public class MoveEvent : ANEvent
    {
        public GraphicLayer layer;
        //点ごとにleft,top,opacity
        public List<double> path = new List<double>();
        public float accel;
        public bool spline;
        public float moveTimer;
        //スプラインの係数(点の番号ごと)
        public Dictionary<string, double> zx = new Dictionary<string, double>();
        public Dictionary<string, double> zy = new Dictionary<string, double>();
        public MoveFunc moveFunc;

        //区間の数
        public int pointCount
        {
            get
            {
                // For example, 4 points (12 values) give 3 segments.
                return path.Count / 3 - 1;
            }
        }

        public override void update( float tick )
        {
            timer += tick;
            // A negative starting timer delays the move.
            if ( timer > 0 )
            {
                float all = limitTime * pointCount;
                float t = timer < all ? timer / all : 1;
                if ( accel > 0 )
                {
                    // A positive accel starts slowly and a negative one ends slowly. For example,
                    // t 0.5 gives 0.25 with accel 2 and 0.75 with accel -2.
                    t = UnityEngine.Mathf.Pow( t, accel );
                }
                else if ( accel < 0 )
                {
                    t = 1 - UnityEngine.Mathf.Pow( 1 - t, -accel );
                }
                //終点の区間を超えないように
                moveTimer = UnityEngine.Mathf.Min( all * t, all * 0.99999f );
                moveFunc( moveTimer );
            }
        }

        public virtual void normalMove( float timer )
        {
            // For example, limitTime 1000 and timer 2500 give segment 2 (offset 6) and t 0.5.
            int pnt = (int)( timer / limitTime ) * 3;
            double t = timer % limitTime / limitTime;
            layer.left = (float)( ( path[pnt + 3] - path[pnt] ) * t + path[pnt] );
            layer.top = (float)( ( path[pnt + 4] - path[pnt + 1] ) * t + path[pnt + 1] );
            layer.image.opacity = (float)( ( path[pnt + 5] - path[pnt + 2] ) * t + path[pnt + 2] );
        }

        public virtual void splineMove( float timer )
        {
            int n = (int)( timer / limitTime );
            double t = timer % limitTime / limitTime;
            layer.left = (float)splineValue( zx, n, 0, t );
            layer.top = (float)splineValue( zy, n, 1, t );
            layer.image.opacity = (float)( ( path[n * 3 + 5] - path[n * 3 + 2] ) * t + path[n * 3 + 2] );
        }

        double splineValue( Dictionary<string, double> z, int n, int offset, double t )
        {
            double p0 = path[n * 3 + offset], p1 = path[n * 3 + 3 + offset];
            double z0 = z[n.ToString()], z1 = z[( n + 1 ).ToString()];
            double s = 1 - t;
            // Cubic spline between p0 and p1 with the second-derivative terms z0 and z1, taking
            // each segment as unit length.
            return s * p0 + t * p1 + ( ( s * s * s - s ) * z0 + ( t * t * t - t ) * z1 ) / 6;
        }

        /// <summary>
        /// 自然スプラインの係数(二階微分)をx,yそれぞれ求める
        /// </summary>
        public void setSpline()
        {
            zx = getSpline( 0 );
            zy = getSpline( 1 );
        }

        Dictionary<string, double> getSpline( int offset )
        {
            // Forward sweep stores the normalized c and right-hand side d; back substitution fills
            // z. z[0] and z[n-1] stay 0, and results are keyed by point index as strings for
            // splineValue.
            int n = pointCount + 1;
            double[] z = new double[n];
            double[] c = new double[n];
            double[] d = new double[n];
            //三重対角の連立方程式 z[i-1]+4z[i]+z[i+1] = 6(p[i+1]-2p[i]+p[i-1]) 両端は0
            for ( int i = 1; i < n - 1; i++ )
            {
                double r = 6 * ( path[( i + 1 ) * 3 + offset] - 2 * path[i * 3 + offset] + path[( i - 1 ) * 3 + offset] );
                double m = 4 - c[i - 1];
                c[i] = 1 / m;
                d[i] = ( r - d[i - 1] ) / m;
            }
            for ( int i = n - 2; i > 0; i-- )
            {
                z[i] = d[i] - c[i] * z[i + 1];
            }
            Dictionary<string, double> res = new Dictionary<string, double>();
            for ( int i = 0; i < n; i++ )
            {
                res[i.ToString()] = z[i];
            }
            return res;
        }
    }
}
