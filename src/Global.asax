<%@ Application Inherits="GlobalAsax" Language="C#" %>
