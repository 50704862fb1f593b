/*
 * Builds and plays the game's sound effects and music through AudioSources created at startup.
 * Start turns each assigned clip or clip array into sources attached under the main camera, routed
 * to the effect or music mixer group from GameData. The public Play and Stop methods then act only
 * on sources that exist and check LocalDataManager's SoundOn or MusicOn flags before starting
 * playback. Engine idle, normal and low-gas sources share an index and are kept mutually exclusive
 * per index. Hit sounds rotate through their arrays using stored counters.
 */
using UnityEngine;

public class SoundController : MonoBehaviour {
	/// <summary>
	/// Linear rolloff makes an effect fade to silence at this distance from the listener.
	/// </summary>
	private float sfxMaxDistance = 4000.0f;
	private AudioSource[] engineSource;

	/// <summary>
	/// Entries line up by index with engineIdleSFX and engineLowGasSFX, so one index selects the
	/// three states of one engine.
	/// </summary>
	public AudioClip[] engineSFX;
	private AudioSource[] engineLowGasSource;

	public AudioClip[] engineLowGasSFX;
	private AudioSource[] engineIdleSource;

	public AudioClip[] engineIdleSFX;
	private AudioSource skidSource;

	public AudioClip skidSFX;
	private AudioSource[] carhitSource;
	public AudioClip[] carhitSFX;
	private AudioSource[] carhitConeSource;
	public AudioClip[] carhitConeSFX;
	private AudioSource[] musicSource;

	public AudioClip[] musicSFX;
	private AudioSource explodeSource;

	public AudioClip explodeSFX;
	private AudioSource crashSource;

	public AudioClip crashSFX;
	private AudioSource boxShatterSource;

	public AudioClip boxShatterSFX;
	private AudioSource coinSource;
	public AudioClip CoinSFX;

	/// <summary>
	/// Round-robin cursors into carhitSource and carhitConeSource; they start at 0 and wrap back to
	/// 0 after the last element.
	/// </summary>
	private int carHitIndex;
	private int carHitConeIndex;

	/// <summary>
	/// Creates a GameObject under Camera.main at zero local position with a fully 3D AudioSource
	/// (spatialBlend 1) on the effects mixer group.
	/// </summary>
	public AudioSource CreateSFXSource(AudioClip clip, bool looping = true, Transform parent = null, int thePriority = 255, float theVolume = 0.5f) {
		var newSource = new GameObject("audio") {
			transform = {
				parent = Camera.main.transform,
				localPosition = Vector3.zero,
				localRotation = Quaternion.identity
			}
		}.AddComponent<AudioSource>();
		newSource.clip = clip;
		newSource.loop = looping;
		newSource.spatialBlend = 1.0f;
		newSource.volume = theVolume;
		newSource.priority = thePriority;
		newSource.rolloffMode = AudioRolloffMode.Linear;
		newSource.maxDistance = this.sfxMaxDistance;
		newSource.outputAudioMixerGroup = GameData.data.sfxMixer;
		return newSource;
	}

	/// <summary>
	/// Same setup as CreateSFXSource, but spatialBlend 0 makes the source 2D, so distance and
	/// rolloff do not change its loudness, and output goes to the music mixer.
	/// </summary>
	public AudioSource CreateMusicSource(AudioClip clip, bool looping = true, Transform parent = null, int thePriority = 255, float theVolume = 1f) {
		var newSource = new GameObject("music") {
			transform = {
				parent = Camera.main.transform,
				localPosition = Vector3.zero,
				localRotation = Quaternion.identity
			}
		}.AddComponent<AudioSource>();
		newSource.clip = clip;
		newSource.loop = looping;
		newSource.spatialBlend = 0.0f;
		newSource.volume = theVolume;
		newSource.priority = thePriority;
		newSource.rolloffMode = AudioRolloffMode.Linear;
		newSource.maxDistance = this.sfxMaxDistance;
		newSource.outputAudioMixerGroup = GameData.data.musicMixer;
		return newSource;
	}

	void Start() {
		// A missing clip leaves its source null, and the matching Play method then does nothing.
		if(crashSFX != null){
			this.crashSource = CreateSFXSource(crashSFX, false, null, 255, 1.0f);
		}
		if(explodeSFX != null){
			this.explodeSource = CreateSFXSource(explodeSFX, false, null, 255, 1.0f);
		}
		if(boxShatterSFX != null){
			this.boxShatterSource = CreateSFXSource(boxShatterSFX, false, null, 255, 1.0f);
		}
		if(CoinSFX != null){
			this.coinSource = CreateSFXSource(CoinSFX, false, null, 255, 1.0f);
		}
		if(skidSFX != null){
			this.skidSource = CreateSFXSource(skidSFX, true, null, 255, 1.0f);
		}
		// Each array is skipped when null or empty, so any source array that exists has at least
		// one element, which the [0] lookups in the music methods rely on.
		if(engineIdleSFX != null && engineIdleSFX.Length != 0){
			this.engineIdleSource = new AudioSource[engineIdleSFX.Length];
			for(int i = 0; i < engineIdleSFX.Length; i++){
				this.engineIdleSource[i] = CreateSFXSource(engineIdleSFX[i], true, null, 255, 1.0f);
			}
		}
		if(engineSFX != null && engineSFX.Length != 0){
			this.engineSource = new AudioSource[engineSFX.Length];
			for(int i = 0; i < engineSFX.Length; i++){
				this.engineSource[i] = CreateSFXSource(engineSFX[i], true, null, 255, 1.0f);
			}
		}
		if(engineLowGasSFX != null && engineLowGasSFX.Length != 0){
			this.engineLowGasSource = new AudioSource[engineLowGasSFX.Length];
			for(int i = 0; i < engineLowGasSFX.Length; i++){
				this.engineLowGasSource[i] = CreateSFXSource(engineLowGasSFX[i], true, null, 255, 1.0f);
			}
		}
		if(carhitSFX != null && carhitSFX.Length != 0){
			this.carhitSource = new AudioSource[carhitSFX.Length];
			for(int i = 0; i < carhitSFX.Length; i++){
				// Hit sources are created at volume 0.5; PlayCarhitConeSound raises the cone ones
				// to 1 when played, while plain car hits stay at 0.5.
				this.carhitSource[i] = CreateSFXSource(carhitSFX[i], false, null, 255, 0.5f);
			}
		}
		if(carhitConeSFX != null && carhitConeSFX.Length != 0){
			this.carhitConeSource = new AudioSource[carhitConeSFX.Length];
			for(int i = 0; i < carhitConeSFX.Length; i++){
				this.carhitConeSource[i] = CreateSFXSource(carhitConeSFX[i], false, null, 255, 0.5f);
			}
		}
		if(musicSFX != null && musicSFX.Length != 0) {
			this.musicSource = new AudioSource[musicSFX.Length];
			for(int i = 0; i < musicSFX.Length; i++) {
				this.musicSource[i] = CreateMusicSource(musicSFX[i], true, null, 255, 1f);
			}
			// Music starts automatically only when gameState is 0; otherwise another caller must
			// invoke PlayMusic.
			if (GameData.data.gameState == 0)
			{
				PlayMusic();
			}
		}
	}

	void Update () {
		
	}

	/// <summary>
	/// Needs at least two music clips; the second plays once without looping, and StopMusic does
	/// not stop it.
	/// </summary>
	public void PlayWinMusic() {
		if (musicSource != null && musicSource.Length > 1 && LocalDataManager.Instance.MusicOn)
		{
			musicSource[1].loop = false;
			musicSource[1].Play();
		}
	}

	public void PlayMusic() {
		// The isPlaying check keeps repeated calls from restarting the track from the beginning.
		if(musicSource != null && LocalDataManager.Instance.MusicOn && !musicSource[0].isPlaying) {
			musicSource[0].loop = true;
			musicSource[0].Play();
		}
	}

	public void StopMusic() {
		if(musicSource != null) {
			musicSource[0].Stop();
		}
	}

	/// <summary>
	/// Returns false when no skid clip was assigned.
	/// </summary>
	public bool IsPlayingSkid() {
		bool result = false;
		if(this.skidSource != null)
		{
			result = this.skidSource.isPlaying;
		}
		return result;
	}

	public void PlayCrashSound() {
		if(this.crashSource != null)
		{
			// A request that arrives while the crash sound is still playing is dropped rather than
			// restarting it; coin, box and skid sounds follow the same rule.
			if(!this.crashSource.isPlaying && LocalDataManager.Instance.SoundOn)
			{
				this.crashSource.volume = 1f;
				this.crashSource.Play();
			}
		}
	}

	public void PlayExplosionSound() {
		// Has no isPlaying check, so calling Play again restarts the explosion from the beginning.
		if(this.explodeSource != null && LocalDataManager.Instance.SoundOn)
		{
			this.explodeSource.volume = 1f;
			this.explodeSource.Play();
		}
	}

	public void PlayCoinSound() {
		if(this.coinSource != null)
		{
			if(!this.coinSource.isPlaying && LocalDataManager.Instance.SoundOn)
			{
				this.coinSource.volume = 1f;
				this.coinSource.Play();
			}
		}
	}

	public void PlayBoxShatterSound() {
		if(this.boxShatterSource != null)
		{
			if(!this.boxShatterSource.isPlaying && LocalDataManager.Instance.SoundOn)
			{
				this.boxShatterSource.volume = 1f;
				this.boxShatterSource.Play();
			}
		}
	}

	public void PlaySkidSound() {
		if(this.skidSource != null)
		{
			if(!this.skidSource.isPlaying && LocalDataManager.Instance.SoundOn)
			{
				this.skidSource.volume = 0.6f;
				this.skidSource.Play();
			}
		}
	}

	public void StopSkidSound() {
		if(this.skidSource != null)
		{
			if(this.skidSource.isPlaying)
			{
				this.skidSource.Stop();
			}
		}
	}

	/// <summary>
	/// Stops the normal and low-gas sources at the same index before playing idle, so an engine
	/// plays one state at a time. An index beyond an array's length makes that array's step a
	/// no-op.
	/// </summary>
	public void PlayEngineIdleSound(int index = 0) {
		if(this.engineIdleSource != null && this.engineIdleSource.Length > index && LocalDataManager.Instance.SoundOn)
		{
			if(this.engineSource != null && this.engineSource.Length > index && this.engineSource[index].isPlaying)
			{
				this.engineSource[index].Stop();
			}
			if(this.engineLowGasSource != null && this.engineLowGasSource.Length > index && this.engineLowGasSource[index].isPlaying) {
				this.engineLowGasSource[index].Stop();
			}
			this.engineIdleSource[index].volume = 0.7f;
			this.engineIdleSource[index].Play();
		}
	}

	public void PlayEngineSound(int index = 0) {
		if(this.engineSource != null && this.engineSource.Length > index && LocalDataManager.Instance.SoundOn)
		{
			if(this.engineIdleSource != null && this.engineIdleSource.Length > index && this.engineIdleSource[index].isPlaying) {
				this.engineIdleSource[index].Stop();
			}
			if(this.engineLowGasSource != null && this.engineLowGasSource.Length > index && this.engineLowGasSource[index].isPlaying) {
				this.engineLowGasSource[index].Stop();
			}
			// Volume and pitch are set on every call, which overwrites any values set on this
			// source elsewhere.
			this.engineSource[index].volume = 0.2f;
			this.engineSource[index].pitch = 1.4f;
			this.engineSource[index].Play();
		}
	}

	/// <summary>
	/// Stop calls do not check SoundOn, so sounds can still be stopped after sound is switched off.
	/// </summary>
	public void StopEngineSound(int index = 0) {
		if(this.engineSource != null && this.engineSource.Length > index)
		{
			this.engineSource[index].Stop();
		}
	}

	public void StopEngineIdleSound(int index = 0) {
		if(this.engineIdleSource != null && this.engineIdleSource.Length > index)
		{
			this.engineIdleSource[index].Stop();
		}
	}

	public void PlayEngineLowGasSound(int index = 0) {
		if(this.engineLowGasSource != null && this.engineLowGasSource.Length > index && LocalDataManager.Instance.SoundOn)
		{
			if(this.engineIdleSource != null && this.engineIdleSource.Length > index && this.engineIdleSource[index].isPlaying) {
				this.engineIdleSource[index].Stop();
			}
			if(this.engineSource != null && this.engineSource.Length > index && this.engineSource[index].isPlaying) {
				this.engineSource[index].Stop();
			}
			this.engineLowGasSource[index].volume = 0.15f;
			this.engineLowGasSource[index].pitch = 1.1f;
			this.engineLowGasSource[index].Play();
		}
	}

	public void StopEngineLowGasSound(int index = 0) {
		if(this.engineLowGasSource != null && this.engineLowGasSource.Length > index)
		{
			this.engineLowGasSource[index].Stop();
		}
	}

	/// <summary>
	/// Plays the current source and advances the cursor; with three clips, successive calls play 0,
	/// 1, 2, 0. Each clip has its own source, so a new hit can play while the previous one is still
	/// sounding.
	/// </summary>
	public void PlayCarhitSound() {
		if(this.carhitSource != null && LocalDataManager.Instance.SoundOn)
		{
			this.carhitSource[this.carHitIndex].Play();
			this.carHitIndex++;
			if (this.carHitIndex >= this.carhitSource.Length)
			{
				this.carHitIndex = 0;
			}
		}
	}

	/// <summary>
	/// Uses the same round-robin as PlayCarhitSound with its own cursor, and sets volume to 1
	/// before each play.
	/// </summary>
	public void PlayCarhitConeSound() {
		if(this.carhitConeSource != null && LocalDataManager.Instance.SoundOn)
		{
			this.carhitConeSource[this.carHitConeIndex].volume = 1f;
			this.carhitConeSource[this.carHitConeIndex].Play();
			this.carHitConeIndex++;
			if (this.carHitConeIndex >= this.carhitConeSource.Length)
			{
				this.carHitConeIndex = 0;
			}
		}
	}
}
