/*
 * Pairs an idle context (in game or customizing) and a costume with the animations to play for
 * them.
 */
using System;
using System.Collections.Generic;

namespace BunnyIntermediateRuntime
{
    public class IdleAnimation
    {
        public IdleType IdleType;
        public Costumes Costume;
        public List<Animation> AnimationName;
    }

    public enum IdleType
    {
        InGame,
        Customize,
    }

    public enum Costumes
    {
        Naked = 0,
        String,
        Astronaut,
        Cleopatra,
        Cowboy,
        Hippy,
        Knight,
        Bow,
        GhettoBlaster,
        Nunchaku,
        RugbyBall,
        SausagePolice,
        /// <summary>
        /// Count equals 12, the number of costumes listed before it.
        /// </summary>
        Count,
    }
}
