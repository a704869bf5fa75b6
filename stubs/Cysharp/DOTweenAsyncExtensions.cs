// Stand-in for UniTask's DOTween support (Cysharp.Threading.Tasks): a tween as a UniTask that
// ends when the tween completes or is killed.
using DG.Tweening;

namespace Cysharp.Threading.Tasks
{
    public static class DOTweenAsyncExtensions
    {
        public static UniTask ToUniTask(this Tween tween)
        {
            if (tween.ended)
            {
                return default;
            }

            var promise = new UniTaskPromise();
            tween.onEnded += () => promise.End(null);
            return new UniTask(promise);
        }
    }
}
