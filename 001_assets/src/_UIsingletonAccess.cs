/*
 * Base for UI components that gives lazy, cached access to the game manager, UI manager, item
 * database and round database singletons. Each property reads the singleton's Instance on first
 * use, or again while the cached field is still null.
 */
using UnityEngine;
 
public class UIsingletonAccess : MonoBehaviour
{
    private GameManager _game;
    protected GameManager game
    {
        get
        {
            if (_game == null)
            {
                _game = GameManager.Instance;
            }
            return _game;
        }
    }
 
    private UImanager _UI;
    protected UImanager UI
    {
        get
        {
            if (_UI == null)
            {
                _UI = UImanager.Instance;
            }
            return _UI;
        }
    }
 
    private ItemDatabase _itemDB;
    protected ItemDatabase itemDB
    {
        get
        {
            if (_itemDB == null)
            {
                _itemDB = ItemDatabase.Instance;
            }
            return _itemDB;
        }
    }
 
    private RoundDatabase _roundDB;
    protected RoundDatabase roundDB
    {
        get
        {
            if (_roundDB == null)
            {
                _roundDB = RoundDatabase.Instance;
            }
            return _roundDB;
        }
    }
}
