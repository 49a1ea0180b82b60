/*
 * Game states with spaced explicit values; building placement is 41, next to base building at 40.
 */
namespace GameData
{
    public enum GameStates
    {
        none = 0,
        in_menu = 10,
        tilemap_battle_attack = 20,
        tilemap_battle_defend = 30,
        tilemap_base_building = 40,
        tilemap_building_placement = 41,
        tilemap_view_base = 50,
        tilemap_replay_video = 60,
        quest_map = 70,
    }
}
