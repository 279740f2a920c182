/*
 * Stores a circle (Center in px and Radius) and one angle range per UI element, and turns angles
 * in degrees or radians into points on that circle as Center + (cos θ, sin θ) * Radius. The static
 * helpers take the center and radius as arguments, while the instance overloads use this
 * component's Center and Radius. Reset fills each range's hidden fields (middle angle, radians and
 * positions) from DegreeStart and DegreeEnd. Those stored positions use the Center and Radius in
 * place at that moment, so Reset has to run again after either changes.
 */
using System;
using UnityEngine;

namespace com.quaretra.project.app.view.ingame
{
    public class Perspective2dSphereSettings : MonoBehaviour
    {
        /// <summary>
        /// ポジションを決める原点座標[px]
        /// </summary>
        public Vector2 Center;
        /// <summary>
        /// ポジションを決める円運動の半径
        /// 原点Centerから円運動を行う半径[px]
        /// </summary>
        public float Radius;
        /// <summary>
        /// UI要素の使用する角度
        /// 座標の数はUI要素の数に依存する
        /// </summary>
        public DegreeInfo[] Degrees;

        /// <summary>
        /// 設定の数を返す（UI要素がいくつ必要か）
        /// </summary>
        public int Count { get { return null != Degrees ? Degrees.Length : 0; } }

        /// <summary>
        /// userDataを保管する
        /// </summary>
        [Serializable]
        public class DegreeInfo
        {
            /// <summary>
            /// Inspector inputs in degrees; every other field of this class is derived from these
            /// two by Reset.
            /// </summary>
            public float DegreeStart;
            public float DegreeEnd;


            /// <summary>
            /// The fields below are kept serialized but hidden in the inspector: Theta* are the
            /// radians of the matching Degree* value and Pos* the matching point on the circle.
            /// </summary>
            [HideInInspector, SerializeField]
            public float DegreeCenter;
            [HideInInspector, SerializeField]
            public float ThetaStart;
            [HideInInspector, SerializeField]
            public float ThetaEnd;
            [HideInInspector, SerializeField]
            public float ThetaCenter;
            [HideInInspector, SerializeField]
            public Vector2 PosStart;
            [HideInInspector, SerializeField]
            public Vector2 PosEnd;
            [HideInInspector, SerializeField]
            public Vector2 PosCenter;
        }

        /// <summary>
        /// [0:360)に整形する
        /// </summary>
        public static float NormalizeDegree(float degree)
        {
            // The C# % keeps the sign of the left operand, so 725 becomes 5 and -725 becomes -5;
            // the next step then lifts -5 to 355.
            if (-360f > degree || degree >= 360f)
            {
                degree = degree % 360;
            }

            // Handles input already in (-360, 0) as well as negative remainders, e.g. -90 becomes
            // 270 and -360 becomes 0.
            if (0f > degree)
            {
                degree = degree + 360;
            }

            return degree;
        }

        /// <summary>
        /// アングルのLerp
        /// </summary>
        public static float LerpDegree(float from, float to, float t)
        {
            from = NormalizeDegree(from);
            to = NormalizeDegree(to);

            // Normal case, e.g. from 10 to 50 at t 0.5 gives 30.
            if (from < to)
            {
                return from + (to - from) * t;
            }
            else
            {
                // Wraps forward through 360 so the lerp takes the counterclockwise way: from 350
                // to 10 becomes 350 to 370, t 0.5 gives 360, normalized to 0.
                to += 360;
                return NormalizeDegree(from + (to - from) * t);
            }
        }

        /// <summary>
        /// ポジションのLerp
        /// </summary>
        public static Vector2 LerpDegreePos(float from, float to, float t, Vector2 center, float radius)
        {
            return RadToPos(LerpDegree(from, to, t) * Mathf.Deg2Rad, center, radius);
        }

        /// <summary>
        /// ポジションのLerp
        /// </summary>
        public Vector2 LerpDegreePos(float from, float to, float t)
        {
            return RadToPos(LerpDegree(from, to, t) * Mathf.Deg2Rad, Center, Radius);
        }

        /// <summary>
        /// ポジションに変更
        /// </summary>
        public static Vector2 DegreeToPos(float degree, Vector2 center, float radius)
        {
            return RadToPos(degree * Mathf.Deg2Rad, center, radius);
        }

        /// <summary>
        /// ポジションに変更
        /// </summary>
        public Vector2 DegreeToPos(float degree)
        {
            return RadToPos(degree * Mathf.Deg2Rad, Center, Radius);
        }

        /// <summary>
        /// ラジアンからポジション
        /// </summary>
        public static Vector2 RadToPos(float theta, Vector2 center, float radius)
        {
            return center + RadToDirection(theta) * radius;
        }

        /// <summary>
        /// ラジアン→ポジション
        /// </summary>
        public Vector2 RadToPos(float theta)
        {
            return RadToPos(theta, Center, Radius);
        }

        /// <summary>
        /// 度 → ベクトル
        /// </summary>
        public static Vector2 DegreeToDirection(float degree)
        {
            return RadToDirection(degree * Mathf.Deg2Rad);
        }

        /// <summary>
        /// ラジアン → ベクトル
        /// </summary>
        public static Vector2 RadToDirection(float theta)
        {
            // Angle 0 points along +x and angles grow toward +y, giving a unit vector.
            return new Vector2(Mathf.Cos(theta), Mathf.Sin(theta));
        }

        /// <summary>
        /// 必要なuserDataを調達する
        /// </summary>
        public void Reset()
        {
            if (null != Degrees && 0 < Degrees.Length)
            {
                for (int i = 0, imax = Degrees.Length; i < imax; i++)
                {
                    DegreeInfo userData = Degrees[i];
                    // The middle follows the wrap: start 300 and end 60 give 0, not 180.
                    userData.DegreeCenter = LerpDegree(userData.DegreeStart, userData.DegreeEnd, 0.5f);
                    // Radians come from the raw, unnormalized degrees; cos and sin repeat every
                    // full turn, so the positions match the normalized angles.
                    userData.ThetaStart = userData.DegreeStart * Mathf.Deg2Rad;
                    userData.ThetaEnd = userData.DegreeEnd * Mathf.Deg2Rad;
                    userData.ThetaCenter = userData.DegreeCenter * Mathf.Deg2Rad;
                    userData.PosStart = RadToPos(userData.ThetaStart);
                    userData.PosEnd = RadToPos(userData.ThetaEnd);
                    userData.PosCenter = RadToPos(userData.ThetaCenter);
                }
            }
            else
            {
                // With no ranges set, one range covering almost the whole circle is created.
                Degrees = new DegreeInfo[1];

                {
                    DegreeInfo userData = new DegreeInfo();
                    userData.DegreeStart = 0;
                    // Set directly rather than through LerpDegree, which would give 179.995 for 0
                    // to 359.99.
                    userData.DegreeCenter = 180f;
                    userData.DegreeEnd = 359.99f;
                    userData.ThetaStart = userData.DegreeStart * Mathf.Deg2Rad;
                    userData.ThetaEnd = userData.DegreeEnd * Mathf.Deg2Rad;
                    userData.ThetaCenter = userData.DegreeCenter * Mathf.Deg2Rad;
                    userData.PosStart = RadToPos(userData.ThetaStart);
                    userData.PosEnd = RadToPos(userData.ThetaEnd);
                    userData.PosCenter = RadToPos(userData.ThetaCenter);
                    Degrees[0] = userData;
                }
            }
        }
    }
}
