// Namespaces that the files import and that hold no type of this program.
namespace DataLayer.DTO.Master.Course { }
namespace DataLayer.IRepository.Clients { }
namespace DataLayer.Models.Response.Repair { }
namespace DataLayer.Models.Response.Users { }
namespace DataLayer.Models.Response.vehicle { }
namespace DataLayer.Model { }
namespace DataLayer.Models.Master.Employee_.Employees__ { }
namespace DataLayer.Models.Master.Program { }
namespace DataLayer.Models.Master.train { }
namespace DataLayer.Models.Response.Course { }
namespace DataLayer.Models.Response.Course_Admin { }
namespace DataLayer.Models.Response.Tutorial { }
