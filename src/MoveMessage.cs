/*
 * Network message that carries one Vector2 direction; Serialize and Deserialize must write and
 * read that single field in the same way.
 */
using UnityEngine;
using UnityEngine.Networking;

public partial class MoveMessage : MessageBase
{
    public Vector2 Direction;

    public MoveMessage() {
        
    }

    public MoveMessage(Vector2 dir) {
        Direction = dir;
    }

    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(Direction);
    }

    public override void Deserialize(NetworkReader reader)
    {
        Direction = reader.ReadVector2();
    }
}
