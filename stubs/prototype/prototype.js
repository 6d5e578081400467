// Stand-in for the Prototype JavaScript library: only Ajax.Request, the call that the iMail Web client's
// message list makes. Not the maker's code. It sends the form-encoded parameters with XMLHttpRequest and
// calls onSuccess(transport) for a 2xx answer, where transport.responseText holds the answer.
var Ajax = {
  Request: function (url, options) {
    var method = (options.method || 'post').toUpperCase(), x = new XMLHttpRequest();
    x.open(method, method == 'GET' && options.parameters ? url + '?' + options.parameters : url);
    x.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded; charset=UTF-8');
    x.onload = function () {
      if (x.status >= 200 && x.status < 300 && options.onSuccess) options.onSuccess(x);
    };
    x.send(method == 'GET' ? null : options.parameters);
  }
};
