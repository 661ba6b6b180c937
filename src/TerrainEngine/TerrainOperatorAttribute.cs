/*
 * An attribute tags a class with an operator id, a type and an override flag, and an abstract base
 * class offers Write and Read hooks that take an operator and a packet object.
 */
namespace TerrainEngine
{
    using System;

    [AttributeUsage(AttributeTargets.Class)]
	public class TerrainOperatorAttribute : Attribute {

        public byte OperatorId;
        public Type OperatorType;
        public bool Override;

        public TerrainOperatorAttribute(byte OperatorId, Type OperatorType, bool Override)
        {
            this.OperatorId = OperatorId;
            this.OperatorType = OperatorType;
            this.Override = Override;
        }
	}
    /*
     * Network Transmitter for operator
     */
    public abstract class ITerrainOperatorNetwork
    {
        public byte OperatorId;
        public Type OperatorType;

        /// <summary>
        /// Both hooks are empty, so a subclass that overrides neither transfers nothing.
        /// </summary>
        public virtual void Write(ITerrainOperator Operator, object Packet)
        {

        }
        public virtual void Read(ITerrainOperator Operator, object Packet)
        {

        }
    }
}
