/*
 * Runs one detonation as a timed coroutine on the hero. It first hides the hero's own light and
 * vignette, clones the bundle's sounds and effects onto the hero, and takes away control and
 * damage. It then zooms the camera in, plays staged sounds, briefly slows time, and grows a
 * glowing donut that carries the enemy damage trigger. Afterwards it fades the donut, destroys the
 * clones, resets time scale, and returns control and the saved damage mode. Finally it eases the
 * zoom back to 1 and restores the hero's objects before setting free again.
 */
using Bomb;
using BepInEx;
using BepInEx.Configuration;
using System.Collections;
using HarmonyLib;
using UnityEngine;
using DebugMod;

public partial class Nuke : BaseUnityPlugin
{
    private IEnumerator ThrowNuke(HeroController hc)
    {



        GameObject hero = hc.gameObject;

        GameObject heroVignette = hero.transform.Find("Vignette").gameObject;
        // Prior active states are saved so the end restores them as they were, rather than simply
        // switching them on.
        bool vignetteWasActive = heroVignette.activeSelf;
        heroVignette.SetActive(false);

        GameObject heroLight = hero.transform.Find("HeroLight").gameObject;
        bool lightWasActive = heroLight.activeSelf;
        heroLight.SetActive(false);


        GameObject effects = hero.transform.Find("Effects").gameObject;
        string effectsName = effects.name;





        // The hero's Effects object keeps this changed name for the whole sequence and gets
        // effectsName back at the end; the effects reference is used directly for the SD Charge Glow
        // lookup.
        effects.name += "(Hornet)";

        lightPre = Nuke.nuke.transform.Find("HeroLight").gameObject;
        vignettePre = Nuke.nuke.transform.Find("Vignette").gameObject;
        soundsPre = Nuke.nuke.transform.Find("Sounds").gameObject;
        GameObject effectsPre = Nuke.nuke.transform.Find("Effects").gameObject;
        donutPre = Nuke.nuke.transform.Find("white_light_donut").gameObject;



        // Both components go onto the donut prefab before it is cloned, so the donut clone gets
        // them; they are destroyed again at the end.
        CircleCollider2D col = AddCollider(donutPre);


        DamageEnemies dam = AddDamager(donutPre);


        donutPre.layer = 17;


        sounds = InstGO(soundsPre);
        // Bundle copy of Effects, held only so it can be destroyed at the end.
        GameObject bundleEffects = InstGO(effectsPre);
        abyssDoorBreak = sounds.transform.Find("abyss_door_break").gameObject;
        bossExplodeClean = sounds.transform.Find("boss_explode_clean").gameObject;
        crystalBreak2 = sounds.transform.Find("crystal_break_2").gameObject;
        dreamDamage = sounds.transform.Find("dream_damage").gameObject;
        explosion1 = sounds.transform.Find("explosion_1").gameObject;
        grimmFireballCast = sounds.transform.Find("grimm_fireball_cast").gameObject;
        heroDamage = sounds.transform.Find("hero_damage").gameObject;
        heroDamageLessHarsh = sounds.transform.Find("hero_damage_less_harsh").gameObject;
        heroDash = sounds.transform.Find("hero_dash").gameObject;
        heroDeathExtraDetails = sounds.transform.Find("hero_death_extra_details").gameObject;
        heroLandHard = sounds.transform.Find("hero_land_hard").gameObject;
        heroVoidScreamSpell = sounds.transform.Find("hero_void_scream_spell").gameObject;
        hollowKnightRumblePreChainBreak = sounds.transform.Find("hollow_knight_rumble_pre_chain_break").gameObject;





        // Time scale is multiplied rather than set; the later ×0.05 and ×20 cancel out, and the
        // final step sets it to 1 outright.
        Time.timeScale *= explosionSpeedConfig.Value;
        foreach (Transform child in sounds.transform)
        {
            // Pitch follows the speed so the sounds stay in step with the scaled waits.
            child.gameObject.GetComponent<AudioSource>().pitch *= explosionSpeedConfig.Value;
            child.gameObject.GetComponent<AudioSource>().volume = nukeVolumeConfig.Value / 2f;
        }



        hollowKnightRumblePreChainBreak.GetComponent<AudioSource>().pitch *= 0.8f;

        // Saved so the player's former damage mode returns after the invulnerable sequence.
        GlobalEnums.DamageMode savedDamageMode = hc.damageMode;
        hc.RelinquishControl();
        hc.damageMode = GlobalEnums.DamageMode.NO_DAMAGE;

        // Removes clones left by an earlier run, if any, before new ones are made.
        if (light != null)
        {
            Destroy(light);
            light = null;
        }


        if (donut != null)
        {
            Destroy(donut);
            donut = null;
        }
        if (vignette != null)
        {
            Destroy(vignette);
            vignette = null;
        }

        free = false;
        Debug.LogWarning("Tactical Nuke Incoming");




        vignette = InstGO(vignettePre);
        float zoomFac = GameCameras.instance.tk2dCam.ZoomFactor;
        int i = 1;





        // Each step moves the zoom 10% of the way to 0.3, shrinking the gap by a factor of 0.9.
        // Starting from 1, the gap after 40 steps is 0.7×0.9^40≈0.01, giving about 0.31. At speed
        // 1 this takes at least 0.4 s of real time.
        while (i <= 40)
        {
            zoomFac += ((0.3f - zoomFac) * 0.1f);
            GameCameras.instance.tk2dCam.ZoomFactor = zoomFac;
            yield return new WaitForSecondsRealtime(0.01f / explosionSpeedConfig.Value);
            i++;

        }
        







        heroDash.GetComponent<AudioSource>().Play();
        abyssDoorBreak.GetComponent<AudioSource>().Play();


        yield return new WaitForSecondsRealtime(0.6f / explosionSpeedConfig.Value);



        heroLandHard.GetComponent<AudioSource>().Play();
        heroDamage.GetComponent<AudioSource>().Play();
        heroDamageLessHarsh.GetComponent<AudioSource>().Play();
        // Drops time to 5% of its current scale for the pause; the ×20 after the wait undoes
        // exactly this.
        Time.timeScale *= 0.05f;


        yield return new WaitForSecondsRealtime(0.8f / explosionSpeedConfig.Value);



        Time.timeScale *= 20f;
        crystalBreak2.GetComponent<AudioSource>().Play();
        // Sends "UP" to the hero's own glow FSM, then "DOWN" 0.15 s later at speed 1.
        effects.transform.Find("SD Charge Glow").gameObject.GetComponent<PlayMakerFSM>().SendEvent("UP");


        yield return new WaitForSecondsRealtime(0.15f / explosionSpeedConfig.Value);
        effects.transform.Find("SD Charge Glow").gameObject.GetComponent<PlayMakerFSM>().SendEvent("DOWN");




        // Three frames pass before the old vignette is replaced by the flash objects.
        yield return null;


        yield return null;


        yield return null;

        Destroy(vignette);
        vignette = null;
        light = InstGO(lightPre);
        donut = InstGO(donutPre);

        // The donut is handed to DebugMod's hitbox renderer only when that plugin is loaded; going
        // through DangerousClass keeps DebugMod types off every other path.
        if (Nuke.SearchForDebugMod())
        {

            DangerousClass.Dangerous(donut);
        }

        vignette = InstGO(vignettePre);
        // Starting scales are read after cloning; the growth loop multiplies these copies and
        // writes them back.
        Vector3 donutScale = donut.transform.localScale;
        Vector3 vignetteScale = vignette.transform.localScale;


        yield return new WaitForSecondsRealtime(0.6f / explosionSpeedConfig.Value);
        bossExplodeClean.GetComponent<AudioSource>().Play();
        explosion1.GetComponent<AudioSource>().Play();
        grimmFireballCast.GetComponent<AudioSource>().Play();


        yield return new WaitForSecondsRealtime(0.6f / explosionSpeedConfig.Value);
        heroVoidScreamSpell.GetComponent<AudioSource>().Play();

        // Local radius 0.7 centred; because the collider scales with the transform, its world size
        // grows with the donut even while the radius is unchanged.
        CircleCollider2D donutCol = donut.GetComponent<CircleCollider2D>();
        donutCol.radius = 0.7f;
        donutCol.offset = new Vector2(0f, 0f);

        // 28 steps: donut scale grows ×1.1 per step (1.1^28≈14.4) and vignette ×1.2 (≈165). The
        // radius stays 0.7 until j=20, grows ×1.1 for j=20..24 (≈1.13), then shrinks ×0.91 for
        // j=25..28 (≈0.77). The rumble starts at j=9 and restarts at j=20.
        for (int j = 1; j < 29; j++)
        {
            donutScale *= 1.1f;

            if (j > 19)
            {


                if (j < 25)
                {
                    donutCol.radius *= 1.1f;
                }
                else
                {
                    donutCol.radius *= 0.91f;
                }
            }

            donut.transform.localScale = donutScale;
            vignetteScale *= 1.2f;
            vignette.transform.localScale = vignetteScale;

            if (j == 9)
            {
                hollowKnightRumblePreChainBreak.GetComponent<AudioSource>().Play();
            }
            if (j == 15)
            {
                heroDeathExtraDetails.GetComponent<AudioSource>().Play();
            }
            if (j == 20)
            {
                dreamDamage.GetComponent<AudioSource>().Play();
                hollowKnightRumblePreChainBreak.GetComponent<AudioSource>().Stop();
                hollowKnightRumblePreChainBreak.GetComponent<AudioSource>().Play();
            }

            yield return new WaitForSecondsRealtime(0.1f / explosionSpeedConfig.Value);
        }

        // Restarts the rumble for the 3 s hold that follows the growth.
        hollowKnightRumblePreChainBreak.GetComponent<AudioSource>().Stop();
        hollowKnightRumblePreChainBreak.GetComponent<AudioSource>().Play();
        yield return new WaitForSecondsRealtime(3f / explosionSpeedConfig.Value);


        SpriteRenderer sr = donut.GetComponent<SpriteRenderer>();


        Color color = sr.color;


        // Alpha is (6−√k)/6: k=1 gives ≈0.83, k=9 gives 0.5, k=36 gives 0. The 36 fixed 0.06 s
        // waits total ≈2.16 s and are not scaled by speed. From k=25 the zoom drifts 1% per step
        // toward 1.
        for (int k = 1; k <= 36; k++)
        {
            color.a = (6f - Mathf.Sqrt(k)) / 6f;

            sr.color = color;




            if (k > 24)
            {

                zoomFac += ((1f - zoomFac) * 0.01f);

                GameCameras.instance.tk2dCam.ZoomFactor = zoomFac;
            }
            yield return new WaitForSecondsRealtime(0.06f);
        }


        Destroy(light);
        light = null;
        Destroy(donut);
        donut = null;
        Destroy(vignette);
        vignette = null;

        // Set to exactly 1, regardless of the scale before the sequence.
        Time.timeScale = 1f;

        hc.RegainControl();
        hc.damageMode = savedDamageMode;




        // 40 steps of 10% toward 1 leave a gap of about 0.6×0.9^40≈0.01, which the following
        // assignment closes.
        for (int l = 1; l <= 40; l++)
        {
            zoomFac += ((1f - zoomFac) * 0.1f);

            GameCameras.instance.tk2dCam.ZoomFactor = zoomFac;
            yield return new WaitForSecondsRealtime(0.005f);
        }




        GameCameras.instance.tk2dCam.ZoomFactor = 1f;

        // These are the components added to the donut prefab, not to the clone destroyed above.
        Destroy(dam);
        Destroy(col);

        Destroy(sounds);
        sounds = null;

        Destroy(bundleEffects);

        effects.name = effectsName;

        heroLight.SetActive(lightWasActive);
        heroVignette.SetActive(vignetteWasActive);
        yield return null;
        // free is set one frame after the hero's objects are restored; the next key press can then
        // start a new run.
        free = true;

    }
}
