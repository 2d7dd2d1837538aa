/*
 * A slot that holds at most one spawned character. Create marks the slot occupied and instantiates
 * the preset's prefab under it. When that character raises OnRemove, the slot is freed and
 * OnNpcRemove is raised.
 */
using System;
using UnityEngine;

namespace Mortal.Battle
{
  /// <summary>
  /// NPC生成點
  /// </summary>
  public class CharacterSpawnPoint : MonoBehaviour
  {
    private Character _instance;

    public event Action OnNpcRemove = () => { };

    public bool IsEmpty { get; private set; }

    private void Awake()
    {
      IsEmpty = true;
    }

    void OnDestroy()
    {
      if (_instance != null)
      {
        _instance.OnRemove -= HandleCharacterRemove;
      }
    }

    public void Create(NpcSpawnPreset preset)
    {
      IsEmpty = false;

      var position = transform.position;
      // Only x is replaced, so the point's y and z are kept. The instance starts at world x -100
      // as a child of this point.
      position.x = -100f;

      GameObject instance = Instantiate(preset.Prefab, position, Quaternion.identity, transform);
      _instance = instance.GetComponent<Character>();
      _instance.OnRemove += HandleCharacterRemove;

      if (preset.UseDialog)
      {
        NpcCharacter npc = instance.GetComponent<NpcCharacter>();
        npc.SetDialogData(preset.DialogData);

      }


    }

    private void HandleCharacterRemove()
    {
      IsEmpty = true;

      OnNpcRemove.Invoke();
    }

  }
}
