/*
 * Decides whether positional game sounds can be heard, given the camera's current angle.
 * CameraController.SetAudioArea pushes the camera angle and a zoom-dependent half-width into camZ
 * and audioArea on each display update. Every sound request then compares the source angle z
 * against that window, after unwrapping across the 0/360 seam. Unit sounds use one AudioSource per
 * commander and sound type, and a request is dropped while that source is still playing.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour {
    [SerializeField] private CameraController cameraController;

    [SerializeField] private AudioSource terrainSfx;
    [SerializeField] private AudioSource[] eraSfx;
    [SerializeField] private AudioSource[] unitMeleeSfx;
    [SerializeField] private AudioSource[] unitProjSfx;
    [SerializeField] private AudioSource[] unitDyingSfx;
    [SerializeField] private AudioClip[] meleeClips;
    [SerializeField] private AudioClip[] projClips;
    [SerializeField] private AudioClip[] dyingClips;

    /// <summary>
    /// Half-width of the audible angular window around camZ. Start sets a first value that
    /// SetAudioArea later replaces. When it is zero the strict comparisons can never pass, so no
    /// positional sound is heard.
    /// </summary>
    private FInt audioArea;
    private FInt camZ;

    private void Start() {
        audioArea = FInt._21;
    }

    public void EraSound(int commander) {
        eraSfx[commander].Play();
    }

    public void SpellSound(FInt z, AudioSource audioSource) { // Mute = far away, !Mute = close
        // Unwraps the seam so distance is measured the short way. With the camera at 10 and a
        // source at 350, z becomes -10 and falls inside 10 ± the half-width.
        if (camZ < FInt._30 && z > FInt._330) {
            z -= FInt._360;
        } else if (camZ > FInt._330 && z < FInt._30) {
            z += FInt._360;
        }
        // Spell sources are muted or unmuted rather than started, so the caller's source keeps
        // running and is only audible inside the window.
        if (z > camZ - audioArea && z < camZ + audioArea) {
            audioSource.mute = false;
        } else {
            audioSource.mute = true;
        }
    }

    public void TerrainSound(FInt z, string value) {
        if (camZ < FInt._30 && z > FInt._330) {
            z -= FInt._360;
        } else if (camZ > FInt._330 && z < FInt._30) {
            z += FInt._360;
        }
        if (z > camZ - audioArea && z < camZ + audioArea) {
            terrainSfx.Play();
        }
    }

    public void UnitSound(FInt z, string type, int commander) {
        if (camZ < FInt._30 && z > FInt._330) {
            z -= FInt._360;
        } else if (camZ > FInt._330 && z < FInt._30) {
            z += FInt._360;
        }
        if (z > camZ - audioArea && z < camZ + audioArea) {
            switch (type) {
                case "melee":
                    MeleeSound(commander);
                    break;
                case "projectile":
                    ProjectileSound(commander);
                    break;
                case "dying":
                    DyingSound(commander);
                    break;
                default:
                    break;
            }
        }
    }

    private void MeleeSound(int commander) {
        // Skipping while the source is playing allows at most one melee sound per commander at a
        // time, instead of restarting the clip.
        if (!unitMeleeSfx[commander].isPlaying) {
            unitMeleeSfx[commander].clip = meleeClips[commander];
            unitMeleeSfx[commander].Play();
        }
    }

    private void ProjectileSound(int commander) {
        if (!unitProjSfx[commander].isPlaying) {
            unitProjSfx[commander].clip = projClips[commander];
            unitProjSfx[commander].Play();
        }
    }

    private void DyingSound(int commander) {
        if (!unitDyingSfx[commander].isPlaying) {
            unitDyingSfx[commander].clip = dyingClips[commander];
            unitDyingSfx[commander].Play();
        }
    }

    public void SetAudioArea(FInt ccZ, FInt ccAudioArea) {
        audioArea = ccAudioArea;
        camZ = ccZ;
    }
}
