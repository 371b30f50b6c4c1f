/*
 * A single hook that receives the environment when a track mesh is generated.
 */
namespace BrameRel.RaceTrack
{
	public interface ITrackEditorUpdatable
	{
		void OnGenerateMesh(Environment.Environment environment);
	}
}
