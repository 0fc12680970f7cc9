using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
[RequireComponent(typeof(AudioSource))]
public class ParticleAudioEmitter : MonoBehaviour {

    //An audio source that can be played at the birth of particles
    public AudioClip onBirthSound;
    //An audio source that can be played at the death of particles
    public AudioClip onDeathSound;

    //The total number of particles amount the last frame
    int _numberOfParticles = 0;

    //The underlying particle system
    protected ParticleSystem linkedParticleSystem;

    public void Awake()
    {
        linkedParticleSystem = GetComponent<ParticleSystem>();
    }

    // Update is called once per frame
    public void Update()
    {
        //The number of particles this frame
        int newNumberOfParticles = linkedParticleSystem.particleCount;

        //Did we get less particles? They died
        if (newNumberOfParticles < _numberOfParticles)
        {
            if (onDeathSound != null)
            {
                AudioManager.instance.PlayEffect(onDeathSound); 
            }  
        }
        //Did we get more particles? They were born
        else if (newNumberOfParticles > _numberOfParticles)
        {
            if(onBirthSound != null)
                AudioManager.instance.PlayEffect(onBirthSound); 
        }
        // Stored every frame so the next comparison is against this frame.
        _numberOfParticles = newNumberOfParticles;
    }
}
