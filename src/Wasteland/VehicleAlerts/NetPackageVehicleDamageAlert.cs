/*
 * Network message carrying a vehicle's entity id and display name; the receiving side shows
 * "<name> is taking damage!" to its primary player unless that player is attached to the vehicle.
 */
using System;

namespace Wasteland.VehicleAlerts
{
    public class NetPackageVehicleDamageAlert : NetPackage
    {
        private int m_entityId;
        private string m_displayName = string.Empty;

        public NetPackageVehicleDamageAlert Setup(int entityId, string displayName)
        {
            m_entityId = entityId;
            // A null name becomes empty, so the message is never built from null.
            m_displayName = displayName ?? string.Empty;
            return this;
        }

        /// <summary>
        /// Fields are read in the same order write sends them: id, then name.
        /// </summary>
        public override void read(PooledBinaryReader _reader)
        {
            m_entityId = _reader.ReadInt32();
            m_displayName = _reader.ReadString();
        }

        public override void write(PooledBinaryWriter _writer)
        {
            base.write(_writer);
            _writer.Write(m_entityId);
            _writer.Write(m_displayName ?? string.Empty);
        }

        public override void ProcessPackage(World _world, GameManager _callbacks)
        {
            try
            {
                // No world, nothing to alert
                if (_world == null) return;

                var lp = _world.GetPrimaryPlayer();
                if (lp == null) return;

                // Suppress for pilot (driver) if they’re attached to this vehicle
                var v = _world.GetEntity(m_entityId) as EntityVehicle;
                // A vehicle not found locally gives null, so the alert still shows.
                if (v != null && lp.AttachedToEntity == v)
                    return;

                string msg = m_displayName + " is taking damage!";
                GameManager.ShowTooltip(lp, msg);
            }
            catch (Exception ex) { VDNDebug.Msg("Client ProcessPackage exception: " + ex); }
        }

        public override int GetLength() => 0;
    }
}
