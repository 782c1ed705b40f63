<%@ Application Inherits="PELVAZA_Class_Explorer.Global" %>
