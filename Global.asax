<%@ Application Inherits="RWKD.MvcApplication" %>
