/// <summary>
/// Action a fatality trigger runs on its animation event.
/// </summary>
public enum FatailityAction
{
    SpawnEffectAtCharacter,
    SpawnEffectAtBone,
    StickEffectToBone,
    Burn,
    Fire,
    DetachHead,
    DetachBodyPart,
    Explode,
    EnableRagdoll,
    PlaySound
}
