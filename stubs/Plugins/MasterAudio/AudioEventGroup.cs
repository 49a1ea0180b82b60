// MasterAudio stand-in: AudioEventGroup, the sound events a custom-event receiver lists; the game only names the type.
public class AudioEventGroup
{
}
