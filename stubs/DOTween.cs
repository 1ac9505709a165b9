// Stand-in for DOTween (namespace DG.Tweening), not the real package: a scale tween run frame by frame
// on the engine stand-in's clock, then its OnComplete callback; it stops if its object is destroyed.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        internal TweenCallback onComplete;
    }

    public class Tweener : Tween
    {
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale( this Transform target, float endValue, float duration )
        {
            Tweener tween = new Tweener();
            Vector3 from = target.localScale;
            double start = Engine.now;
            Engine.jobs.Add( () =>
            {
                if( target == null )
                {
                    return true;
                }
                float k = (float)Math.Min( 1.0, ( Engine.now - start ) / duration );
                target.localScale = new Vector3( from.x + ( endValue - from.x ) * k, from.y + ( endValue - from.y ) * k, from.z + ( endValue - from.z ) * k );
                if( k < 1f )
                {
                    return false;
                }
                if( tween.onComplete != null )
                {
                    tween.onComplete();
                }
                return true;
            } );
            return tween;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>( this T tween, TweenCallback action ) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }
    }
}
