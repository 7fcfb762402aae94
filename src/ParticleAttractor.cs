/*
 * Pulls each particle of the attached ParticleSystem toward the nearest point on a target
 * BoxCollider's bounds once it has lived for delay seconds. Each frame it reads all particles. It
 * keys each particle's start point, target point and elapsed time by randomSeed. It samples one
 * shared, paused, eased tweener at that elapsed time to get the position, then writes the
 * particles back. Entries are dropped when a particle is about to die, or all at once when no
 * particles remain.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using DG.Tweening;

public class ParticleAttractor : LanmeLia {
	public float delay = 0f;
	public BoxCollider target;
	public Ease ease;

	private ParticleSystem part;
	private ParticleSystem.Particle[] particles;
	private Dictionary<uint,Vector3>	toPositions;
	private Dictionary<uint,Vector3>	fromPosition;
	private Dictionary<uint,float>		timers;
	private uint particleUUID;

	private Tweener tweener;
	private Vector3			tweenerValue;

	void Start(){
		base.Start();

		part = GetComponent<ParticleSystem>();
		tweener  =  DOTween.To(() => tweenerValue,
							x => tweenerValue = x,
							Vector3.zero, 1f)
							.Pause();
		tweener.SetEase(ease);

		ClearMemory();
	}

	protected void ClearMemory(){
		// Capacity is twice maxParticles, so the tables rarely need to grow.
		toPositions = new Dictionary<uint, Vector3>(part.main.maxParticles*2);
 		fromPosition = new Dictionary<uint, Vector3>(part.main.maxParticles*2);
		timers = new Dictionary<uint, float>(part.main.maxParticles*2);
	}

	void Update(){
		if(target == null)
			return;

		particles = new ParticleSystem.Particle[part.particleCount];
		part.GetParticles(particles);

		if(particles == null || particles.Length == 0){
			if(toPositions.Count>0){
				ClearMemory();
			}

			return;
		}


		for(int i = 0; i < particles.Length ; i++){
			// A particle's age is startLifetime minus remainingLifetime. With a lifetime of 2 and
			// a delay of 0.5, it is skipped while more than 1.5 seconds remain.
			if(particles[i].remainingLifetime > particles[i].startLifetime - delay)
				continue;
			particleUUID = particles[i].randomSeed;
			
			if(!toPositions.ContainsKey(particleUUID)){
				this.timers[particleUUID] = 0f;
				this.fromPosition[particleUUID] = particles[i].position; 
				toPositions[particleUUID] = target.ClosestPointOnBounds(fromPosition[particleUUID]);				
			}

			this.timers[particleUUID] += Time.deltaTime;
			// The tween length is the lifetime constant minus delay, for example 2 - 0.5 = 1.5 s,
			// so the particle arrives as its lifetime runs out.
			tweener.ChangeValues(fromPosition[particleUUID],toPositions[particleUUID], part.main.startLifetime.constant - delay);
			tweener.Goto(this.timers[particleUUID], false);
			particles[i].position = tweenerValue;

			if(particles[i].remainingLifetime <= Time.deltaTime) {
				Debug.Log("FOund a particle that will soon be killed!! Sherlock be aware!");
				toPositions.Remove(particleUUID);
				fromPosition.Remove(particleUUID);
				timers.Remove(particleUUID);
			}
		}
		part.SetParticles(particles, particles.Length); 
	}

	private void OnDestroy() {
		if (tweener != null) {
			tweener.Kill();
			tweener = null;
		}
	}
}
