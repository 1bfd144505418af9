using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/*
 * Animation d'interface : DoAnimation la joue sur sa durée, image par image (Time.deltaTime),
 * d'un coup (sans attendre d'image) pour une durée nulle. Le départ est pris quand elle commence.
 */
public abstract class UIAnimation
{
    public abstract IEnumerator DoAnimation();

    // Appelle pStep(t), t allant de 0 à 1 sur pDuration secondes, et pStep(1) à la fin
    protected static IEnumerator Play(float pDuration, Action<float> pStep)
    {
        for (float lTime = 0; lTime < pDuration; lTime += Time.deltaTime)
        {
            pStep(lTime / pDuration);
            yield return null;
        }
        pStep(1);
    }
}

/*
 * Change l'alpha du CanvasGroup de pTarget ; pDisableOnEnd : désactive l'objet à la fin
 */
public class UIAnim_ChangeAlphaGroup : UIAnimation
{
    CanvasGroup mGroup;
    float mDuration;
    float mTargetAlpha;
    bool mDisableOnEnd;

    public UIAnim_ChangeAlphaGroup(RectTransform pTarget, float pDuration, float pTargetAlpha, bool pDisableOnEnd)
    {
        mGroup = pTarget.GetComponent<CanvasGroup>();
        mDuration = pDuration;
        mTargetAlpha = pTargetAlpha;
        mDisableOnEnd = pDisableOnEnd;
    }

    public override IEnumerator DoAnimation()
    {
        float lStart = mGroup.alpha;
        return Play(mDuration, t =>
        {
            mGroup.alpha = Mathf.Lerp(lStart, mTargetAlpha, t);
            if (t == 1 && mDisableOnEnd)
            {
                mGroup.gameObject.SetActive(false);
            }
        });
    }
}

/*
 * Plusieurs animations : ensemble, ou l'une après l'autre si pSequential ; finie quand toutes le sont
 */
public class UIAnim_Group : UIAnimation
{
    List<UIAnimation> mAnimations = new List<UIAnimation>();
    bool mSequential;

    public UIAnim_Group(bool pSequential)
    {
        mSequential = pSequential;
    }

    public void AddAnimation(UIAnimation pAnimation)
    {
        mAnimations.Add(pAnimation);
    }

    public override IEnumerator DoAnimation()
    {
        if (mSequential)
        {
            foreach (UIAnimation lAnim in mAnimations)
            {
                IEnumerator lRun = lAnim.DoAnimation();
                while (lRun.MoveNext())
                {
                    yield return null;
                }
            }
            yield break;
        }
        List<IEnumerator> lRunning = mAnimations.ConvertAll(lAnim => lAnim.DoAnimation());
        lRunning.RemoveAll(lRun => !lRun.MoveNext());
        while (lRunning.Count > 0)
        {
            yield return null;
            lRunning.RemoveAll(lRun => !lRun.MoveNext());
        }
    }
}

/*
 * Change la taille de pTarget (selon ses ancres)
 */
public class UIAnim_ChangeSize : UIAnimation
{
    float mDuration;
    RectTransform mTarget;
    Vector2 mSize;

    public UIAnim_ChangeSize(float pDuration, RectTransform pTarget, Vector2 pSize)
    {
        mDuration = pDuration;
        mTarget = pTarget;
        mSize = pSize;
    }

    public override IEnumerator DoAnimation()
    {
        Vector2 lStart = mTarget.rect.size;
        return Play(mDuration, t =>
        {
            Vector2 lSize = Vector2.Lerp(lStart, mSize, t);
            mTarget.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, lSize.x);
            mTarget.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, lSize.y);
        });
    }
}

/*
 * Déplace pTarget jusqu'à pPosition (anchoredPosition)
 */
public class UIAnim_GoToPosition : UIAnimation
{
    float mDuration;
    RectTransform mTarget;
    Vector2 mPosition;

    public UIAnim_GoToPosition(float pDuration, RectTransform pTarget, Vector2 pPosition)
    {
        mDuration = pDuration;
        mTarget = pTarget;
        mPosition = pPosition;
    }

    public override IEnumerator DoAnimation()
    {
        Vector2 lStart = mTarget.anchoredPosition;
        return Play(mDuration, t => mTarget.anchoredPosition = Vector2.Lerp(lStart, mPosition, t));
    }
}
