/*
 * Runs the splash sequence. CycleLogos fades and scales in each logo in turn, holds it for the
 * tweakable minimum display time plus the tween time, and fades out every logo except the last.
 * FadeOut then fades the background together with that last logo and calls the given delegate when
 * the background tween ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SplashScreenContainer : ELNERO_MonoBehaviour {

    public List<GameObject> splashScreenLogos;
    public GameObject backgroundTexture;

    public float splashBackgroundFadeTime = 0.5f;
    public float splashLogoTweenTime = 0.2f;

    public IEnumerator CycleLogos() {
        List<GameObject>.Enumerator logoEnumer = splashScreenLogos.GetEnumerator();
        while ( logoEnumer.MoveNext() ) {
            FadeInNextLogo( logoEnumer.Current );

            yield return new WaitForSeconds( Singleton<Tweakables>.Instance.UI.minSplashScreenDisplayTime + splashLogoTweenTime );

            if ( splashScreenLogos[splashScreenLogos.Count - 1] != logoEnumer.Current ) {
                FadeOutLogo( logoEnumer.Current );
            }
        }
    }

    public void FadeOut( EventDelegate onFadeOut ) {
        TweenAlpha tween = TweenAlpha.Begin( backgroundTexture, splashBackgroundFadeTime, 0 );
        tween.AddOnFinished( onFadeOut );
        
        // Needs at least one logo, because it reads the last entry.
        FadeOutLogo( splashScreenLogos[splashScreenLogos.Count-1] );
    }

    private void FadeInNextLogo( GameObject logo ) {
        logo.transform.localScale = Vector3.zero;
        // Alpha is set to 0 with a zero-length tween before the logo is activated, so it does not
        // appear at full opacity for a frame.
        TweenAlpha.Begin( logo, 0, 0 );
        logo.SetActive( true );
        TweenAlpha.Begin( logo, splashLogoTweenTime, 1 );
        TweenScale.Begin( logo, splashLogoTweenTime, Vector3.one );
    }

    private void FadeOutLogo( GameObject logo ) {
        TweenAlpha.Begin( logo, splashLogoTweenTime, 0 );
        TweenScale.Begin( logo, splashLogoTweenTime, Vector3.zero );
    }
}
