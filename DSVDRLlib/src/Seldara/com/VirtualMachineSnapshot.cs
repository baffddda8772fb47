/*
 * Pairs a snapshot name, fixed at construction, with a virtual machine configuration that can be
 * reassigned.
 */
namespace Seldara.com
{
    class VirtualMachineSnapshot
    {
        private string _name;

        public VirtualMachineSnapshot(string name)
        {
            _name = name;
        }

        /// <summary>
        /// The constructor never assigns this, so callers set it separately.
        /// </summary>
        public Vim25Api.VirtualMachineConfigInfo Config { get;	set; }

        public string Name { get { return _name; } }
    }
}
