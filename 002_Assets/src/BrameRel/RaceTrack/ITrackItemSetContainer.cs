/*
 * Exposes a track item set that holders can both read and replace.
 */
namespace BrameRel.RaceTrack
{
	public interface ITrackItemSetContainer
	{
		TrackItemManager.TrackItemSet TrackItems { get; set; }
	}
}
