// Namespaces that the files import and that hold no type of this program.
namespace DataLayer.DTO.Master.Course { }
namespace DataLayer.IRepository.Clients { }
namespace DataLayer.Models.Request.Tutorial { }
namespace DataLayer.Models.Response.Repair { }
namespace DataLayer.Models.Response.Users { }
namespace DataLayer.Models.Response.vehicle { }
namespace DataLayer.Master.DataAccess { }
namespace DataLayer.Models.Caregiver { }
namespace DataLayer.Models.Chat { }
namespace DataLayer.Models.Child.Fines { }
namespace DataLayer.Models.Child.IFTA { }
namespace DataLayer.Models.Child.IFTA_dtos { }
namespace DataLayer.Models.Child.Installation { }
