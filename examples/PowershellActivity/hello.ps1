param($FirstName, $LastName)
@{DisplayName = "$FirstName $LastName"}
