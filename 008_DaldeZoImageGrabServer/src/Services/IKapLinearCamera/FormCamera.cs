/*
 * Control panel window for the camera service: the two-argument constructor keeps the context and
 * service, and the form's only button stops the service's continuous grab.
 */
using System.Windows.Forms;
using SysaLix.Service;

namespace DaldeZo.ImageGrabServer.Services.IKapLinearCamera;

internal partial class FormCamera : Form
{
    private readonly ServiceContext _context;
    private readonly KapLinearCameraService _service;

    public FormCamera()
    {
        InitializeComponent();
    }

    public FormCamera(ServiceContext context, KapLinearCameraService service):this()
    {
        _context = context;
        _service = service;
    }

    private void button1_Click(object sender, System.EventArgs e)
    {
        _service.Stop();
    }
}
