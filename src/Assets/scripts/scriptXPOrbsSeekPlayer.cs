/*
 * Draws a burst of XP particles toward the player and turns each one that arrives into one XP
 * point. The player's transform and scriptPlayer are found once by the Player tag and shared by
 * every instance through static fields.
 */
using UnityEngine;
using System.Collections.Generic;
[System.Serializable]
public class scriptXPOrbsSeekPlayer : MonoBehaviour {

	private ParticleSystem partSys;
	private scriptAudioPitchShifter pitchShifty;
	[System.NonSerialized] static Transform player;
	[System.NonSerialized] static scriptPlayer playerPlay;

	private bool triggered;

	public void Start()
	{
		partSys = GetComponent<ParticleSystem>();
		pitchShifty = GetComponent<scriptAudioPitchShifter>();

		if(!player)
		{
			player = GameObject.FindGameObjectWithTag("Player").transform;
			playerPlay = player.GetComponent<scriptPlayer>();
		}
	}

	public void Update()
	{
		if(partSys.particleCount > 0)
		{
			triggered = true;
			ParticleSystem.Particle[] particles = new ParticleSystem.Particle[partSys.particleCount];
			List<ParticleSystem.Particle> lived = new List<ParticleSystem.Particle>();
			float time = partSys.time;

			// For the first 2 seconds of the system's time, the particles move freely.
			if(time <= 2)
				return;

			int count = partSys.GetParticles(particles);
			for(int i = 0; i < particles.Length; i++)
			{
				if(Vector3.Distance(particles[i].position, player.position) < 0.25f)
				{
					pitchShifty.Play();
					count--;
					playerPlay.AddXP(1);
				}
				else
				{
					// Steers velocity toward the player at speed 3 × time, blended by time − 2:
					// halfway at time 2.5, fully from time 3.
					particles[i].velocity = Vector3.Lerp(particles[i].velocity, (player.position - particles[i].position).normalized * (3 * time), Mathf.Clamp01(time - 2));
					lived.Add(particles[i]);
				}
			}
			partSys.SetParticles(lived.ToArray(), count);
		}
		else if(triggered)
			Destroy(transform.parent.gameObject);
	}
}
