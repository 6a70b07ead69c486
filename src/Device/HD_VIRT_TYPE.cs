/*
 * Three integer-coded virtualization types: HD_VIRT_TYPE_LEGACY 0, HD_VIRT_TYPE_VMX 1,
 * HD_VIRT_TYPE_SVM 2.
 */
namespace BrilaLix.hyperDroid.Device
{
    enum HD_VIRT_TYPE
    {
        HD_VIRT_TYPE_LEGACY = 0,
        HD_VIRT_TYPE_VMX = 1,
        HD_VIRT_TYPE_SVM = 2
    }
}
