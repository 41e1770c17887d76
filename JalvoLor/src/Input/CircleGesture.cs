/*
 * Recognises a roughly circular one-finger stroke from per-frame touch state. Each call with a
 * touch present appends the first touch's position, and a fresh press starts a new stroke. Once
 * ten or more points exist, a centre is taken from the points' bounding box. The stroke is
 * accepted only if every point stays inside a radius band and the angle from the start point turns
 * back at most once, apart from the last few points. A match clears the stroke and returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework;
using JalvoLor.Utils;

namespace JalvoLor.Input
{
    public class CircleGesture
    {
        /// <summary>
        /// Points must lie between 30% and 170% of the reference radius; for example, a radius of
        /// 100 allows distances from 30 to 170.
        /// </summary>
        private const float RADIUS_VARIANCE_PERCENT = 0.7f;
        /// <summary>
        /// After the angle has turned back once, it may rise again only within the last 6 points.
        /// </summary>
        private const float OVERLAP_TOLERANCE = 6;
        
        private List<Vector3> m_Points;
        /// <summary>
        /// Vector3.Zero marks that no start point has been recorded yet.
        /// </summary>
        private Vector3 m_FirstTouch;

        public CircleGesture()
        {
            m_Points = new List<Vector3>();
        }

        public bool HandleInput(GameTimerEventArgs gameTime, InputState inputState)
        {
            if (inputState.TouchState.Count() > 0)
            {
                var touch = inputState.TouchState[0];
                // A new press throws away the previous stroke, so each stroke starts from its own
                // press.
                if (touch.State == TouchLocationState.Pressed)
                {
                    m_Points.Clear();
                    m_FirstTouch = Vector3.Zero;
                }

                if (m_FirstTouch == Vector3.Zero)
                {
                    m_FirstTouch = new Vector3(inputState.TouchState[0].Position, 0);
                }

                m_Points.Add(new Vector3(touch.Position, 0));

                // Strokes with fewer than ten points are never evaluated and return false.
                if (m_Points.Count >= 10)
                {
                    Vector3 min = m_FirstTouch, minX = m_FirstTouch;
                    // The index 10000 means no point went beyond the first touch on that side.
                    int minInd = 10000, minXInd = 10000;
                    Vector3 max = m_FirstTouch, maxX = m_FirstTouch;
                    int maxInd = 10000, maxXInd = 10000;

                    int count = 0;
                    foreach (Vector3 item in m_Points)
                    {
                        if (item.X > maxX.X)
                        {
                            maxX = item;
                            maxXInd = count;
                        }

                        if (item.X < minX.X)
                        {
                            minX = item;
                            minXInd = count;
                        }

                        if (item.Y > max.Y)
                        {
                            max = item;
                            maxInd = count;
                        }

                        if (item.Y < min.Y)
                        {
                            min = item;
                            minInd = count;
                        }
                        count++;
                    }

                    
                    if (maxXInd == 10000)
                        maxX = m_FirstTouch;
                    if (minXInd == 10000)
                        minX = m_FirstTouch;
                    if (maxInd == 10000)
                        max = m_FirstTouch;
                    if (minInd == 10000)
                        min = m_FirstTouch;
                   
                    // The centre is the middle of the bounding box; for example, X from 100 to 300
                    // and Y from 50 to 250 gives (200, 150).
                    Vector3 calculatedCenter = new Vector3(minX.X + (maxX.X - minX.X)/2, min.Y + (max.Y - min.Y)/2, 0);

                    // Despite its name, this is the distance from the centre to the first touch,
                    // not an average over the points.
                    float averageRadius = Math.Abs(Vector3.Distance(calculatedCenter, m_FirstTouch));

                    // Strokes with a reference radius under 30 are rejected, which filters out
                    // taps and tiny wiggles.
                    if (averageRadius < 30.0f)
                        return false;

                    
                    float currentAngle = 0;
                    bool addedLoop = false;

                    float minRadius = averageRadius - (averageRadius*RADIUS_VARIANCE_PERCENT);
                    float maxRadius = averageRadius + (averageRadius*RADIUS_VARIANCE_PERCENT);
                    count = 0;

                    foreach (Vector3 item in m_Points)
                    {
                        float currentRadius = Math.Abs(Vector3.Distance(calculatedCenter, item));

                        // Check if radius constant
                        if ((currentRadius < minRadius) || (currentRadius > maxRadius))
                        {
                            return false;
                        }

                        // Measures each point's angle around the centre relative to the line from
                        // the centre to the start point.
                        float tempAngle = Helper.AngleBetweenLines(m_FirstTouch, calculatedCenter, item, calculatedCenter);
                        
                        // Check the angle progression
                        if (tempAngle > currentAngle)
                        {
                            // For example, with 20 points a rise after the turn fails at indices 0
                            // to 13 and is tolerated at 14 to 19.
                            if (addedLoop && count < m_Points.Count - OVERLAP_TOLERANCE)
                            {
                                return false;
                            }
                        }

                        if (tempAngle < currentAngle && !addedLoop)
                        {
                            addedLoop = true;
                        }

                        currentAngle = tempAngle;
                        count++;
                    }

                    // Clearing on success stops the same stroke from matching again on the next
                    // frame.
                    m_Points.Clear();
                    m_FirstTouch = Vector3.Zero;
                    
                    return true;
                }
            }

            // With no touches, the stored points are kept and nothing matches.
            return false;
        }


    }
}
