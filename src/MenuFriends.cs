/*
 * Opening the menu makes ShowFriends the network manager's friend-status callback and asks for a
 * fresh update, so the list is rebuilt from every status dictionary that arrives afterwards. The
 * entry field feeds adding a friend, joining a room or joining a party lobby, and each of these
 * clears it. Rows are clones of friendProto.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The friends menu: a friend id or room name typed into entry, and the list of friends with each one's state and REMOVE button.</summary>
public class MenuFriends : Menu {
  [SerializeField] private Text entry;
  [SerializeField] private Transform list;
  [SerializeField] private Text friendProto;

  public override void OpenMenu() {
    base.OpenMenu();
    NetworkManagerTorrinex.onFriendStatusesChanged = ShowFriends;
    NetworkManagerTorrinex.Instance().ForceFriendStatusesUpdate();
  }

  public void AddFriend() {
    if (entry.text != "")
      NetworkManagerTorrinex.Instance().AddFriend(entry.text);
    entry.text = "";
  }

  public void JoinRoom() {
    NetworkManagerTorrinex.Instance().JoinGame(entry.text, false, true, null);
    entry.text = "";
  }

  public void JoinParty() {
    LobbyManager.Instance().JoinGameLobby(entry.text);
    entry.text = "";
  }

  void ShowFriends(Dictionary<string, NetworkManagerTorrinex.FriendStatus> statuses) {
    if (list == null)
      return;
    // Rows are removed from the back so indices stay valid as DestroyImmediate shrinks childCount,
    // and old rows are gone before the new ones are added.
    for (int i = list.childCount - 1; i >= 0; i--)
      DestroyImmediate(list.GetChild(i).gameObject);
    foreach (KeyValuePair<string, NetworkManagerTorrinex.FriendStatus> f in statuses) {
      // Each REMOVE listener captures its own row's id.
      string id = f.Key;
      Text friend = Instantiate(friendProto, list);
      friend.gameObject.SetActive(true);
      friend.name = "Friend" + id;
      // Being in a game outranks being online: a friend with displayName A, id 42, online but not
      // in a game reads "A (42) ONLINE".
      friend.text = f.Value.displayName + " (" + id + ") " + (f.Value.Ingame() ? "IN GAME" : f.Value.isOnline ? "ONLINE" : "OFFLINE");
      Button remove = friend.GetComponentInChildren<Button>(true);
      remove.name = "Remove" + id;
      remove.onClick.AddListener(() => NetworkManagerTorrinex.Instance().RemoveFriend(id));
    }
  }
}
